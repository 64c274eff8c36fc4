/*
 * Decodes text either from Base64 as UTF-16 or by flipping each character's low byte; the
 * remaining members are empty stubs.
 */
using System;

internal class StringHelpers {
	internal static void SetEnabled(bool enabled) {}
	internal static string InvertCharCodes(string text) {
		var result = "";
		for (var index = 0; index < text.Length; index++) {
			// The byte cast keeps only the low 8 bits, so 'A' (65) becomes 190, and a second pass
			// restores characters below 256.
			result += (((char)(255 - (byte)text[index]))).ToString();
		}
		return result;
	}
	internal static string FromBase64Text(string text) {
		byte[] bytes = System.Convert.FromBase64String(text);
		// Decoded bytes are read as UTF-16 little-endian, and invalid Base64 throws a
		// FormatException.
		return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
	}
	internal static int GetDefaultCount() { return 0; }
	internal static object GetDefaultValue() { return null; }
	internal static void Reset() {}
}
