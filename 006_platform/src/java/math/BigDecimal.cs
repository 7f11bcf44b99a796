/*
 * Partial BigDecimal backed by System.Decimal, so precision and range are limited to what decimal
 * holds. Values come from strings or ints, are combined by Multiply, and are turned back into text
 * or an int.
 */
using java.lang;
using CI = System.Globalization.CultureInfo;

namespace java.math
{
	/// <summary>
	/// Immutable signed decimal numbers backed by System.Decimal - partial implementation
	/// </summary>
	public sealed class BigDecimal
	{
		private readonly decimal value;
		
		private BigDecimal(decimal value)
		{
			this.value = value;
		}
		
		public BigDecimal(string val)
		{
			if (val == null)
				throw new System.NullReferenceException();
			// Parsing uses the invariant culture and allows only a sign, a decimal point and an
			// exponent, so whitespace or group separators cause a NumberFormatException.
			if (!decimal.TryParse(val, 
				System.Globalization.NumberStyles.AllowLeadingSign | 
				System.Globalization.NumberStyles.AllowDecimalPoint | 
				System.Globalization.NumberStyles.AllowExponent, 
				System.Globalization.CultureInfo.InvariantCulture, out value))
				throw new NumberFormatException(null);
		}

		public BigDecimal(int val)
		{
			this.value = (decimal) val;
		}
		
		public BigDecimal Multiply(BigDecimal multiplicand)
		{
			return new BigDecimal(this.value * multiplicand.value);
		}

		public int IntValue()
		{
		var a = decimal.Truncate(value);
		if (a >= long.MinValue && a <= long.MaxValue)
			return (int) (long) a;
		// Outside the long range, the value is first reduced modulo 2^32 so the long cast cannot
		// overflow; the int cast then keeps the low 32 bits.
		return (int) (long) (a % (1L << 32));
		}

		public override string ToString()
		{
			return this.value.ToString(CI.InvariantCulture);
		}
	}
}
