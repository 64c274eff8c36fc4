// Stand-in for the outside arbitrary-precision class BigInteger that SharewareLock is written
// against (NuGet serves no package of it). Only the members SharewareLock calls; all arithmetic
// is handed on to System.Numerics.BigInteger.
using System;

/// <summary>
/// An arbitrary-precision integer, a replacement for the outside BigInteger class.
/// </summary>
internal class BigInteger
{
    /// <summary>
    /// The value held
    /// </summary>
    private readonly System.Numerics.BigInteger value;

    private BigInteger(System.Numerics.BigInteger value)
    {
        this.value = value;
    }

    /// <summary>
    /// Copies another BigInteger.
    /// </summary>
    public BigInteger(BigInteger other)
    {
        value = other.value;
    }

    /// <summary>
    /// Parses a string of digits in the given radix (10 or 16).
    /// </summary>
    /// <exception cref="FormatException">A character is not a digit of the radix, or there is none</exception>
    public BigInteger(string digits, int radix)
    {
        if (digits.Length == 0)
            throw new FormatException("No digits");

        foreach (char c in digits)
        {
            int digit = Uri.IsHexDigit(c) ? Uri.FromHex(c) : radix;
            if (digit >= radix)
                throw new FormatException("Not a digit of radix " + radix + ": " + c);
            value = value * radix + digit;
        }
    }

    public static implicit operator BigInteger(int number)
    {
        return new BigInteger((System.Numerics.BigInteger)number);
    }

    public static BigInteger operator +(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value + b.value);
    }

    public static BigInteger operator *(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value * b.value);
    }

    public static BigInteger operator /(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value / b.value);
    }

    public static BigInteger operator %(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value % b.value);
    }

    public static bool operator >(BigInteger a, BigInteger b)
    {
        return a.value > b.value;
    }

    public static bool operator <(BigInteger a, BigInteger b)
    {
        return a.value < b.value;
    }

    /// <summary>
    /// Returns this^exponent (mod modulus).
    /// </summary>
    public BigInteger modPow(BigInteger exponent, BigInteger modulus)
    {
        return new BigInteger(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
    }

    /// <summary>
    /// Returns the x in [0, modulus) with this*x = 1 (mod modulus), by the extended Euclidean algorithm.
    /// </summary>
    /// <exception cref="ArithmeticException">There is no inverse</exception>
    public BigInteger modInverse(BigInteger modulus)
    {
        System.Numerics.BigInteger r0 = modulus.value, r1 = value % modulus.value;
        System.Numerics.BigInteger t0 = 0, t1 = 1;
        while (!r1.IsZero)
        {
            System.Numerics.BigInteger q = r0 / r1;
            System.Numerics.BigInteger r2 = r0 - q * r1;
            System.Numerics.BigInteger t2 = t0 - q * t1;
            r0 = r1; r1 = r2;
            t0 = t1; t1 = t2;
        }

        if (r0 != 1)
            throw new ArithmeticException("No inverse exists");

        return new BigInteger(t0 < 0 ? t0 + modulus.value : t0);
    }

    /// <summary>
    /// Returns the value in upper-case hexadecimal digits.
    /// </summary>
    public string ToHexString()
    {
        string hex = value.ToString("X").TrimStart('0');
        return hex.Length == 0 ? "0" : hex;
    }

    /// <summary>
    /// Returns the value as an int.
    /// </summary>
    public int IntValue()
    {
        return (int)value;
    }

    /// <summary>
    /// Returns the value in decimal digits.
    /// </summary>
    public override string ToString()
    {
        return value.ToString();
    }
}
