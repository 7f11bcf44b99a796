using System;

namespace java.lang
{
	/// <summary>
	/// Converts <code>double</code> and <code>float</code> values to the same
	/// decimal strings that Java's <code>toString()</code> produces.
	/// </summary>
	internal sealed class FloatingDecimal
	{
		/// <summary>
		/// A double stores 52 fraction bits below an implicit leading one; FRACT_HOB is that
		/// implicit bit, and the masks select the fraction, exponent and sign fields.
		/// </summary>
		private const int EXP_SHIFT = 52;
		private const long FRACT_HOB = 1L << EXP_SHIFT; // assumed High-Order bit in fractBits
		private const long EXP_ONE = (long)0x3ff << EXP_SHIFT; // exponent of 1.0
		private const long SIGNIF_BIT_MASK = FRACT_HOB - 1;
		private const long EXP_BIT_MASK = unchecked((long)0x7ff << EXP_SHIFT);
		private const long SIGN_BIT_MASK = unchecked((long)0x8000000000000000L);

		private const int EXP_BIAS = 1023;

		// * maximum and minimum exponent values for binary number.
		private const int MAX_SMALL_BIN_EXP = 62;
		/// <summary>
		/// Binary exponent range in which Dtoa tries the pure long fast path before falling back to
		/// the general algorithm.
		/// </summary>
		private const int MIN_SMALL_BIN_EXP = -21;

		private const int SINGLE_EXP_SHIFT = 23;
		private const int SINGLE_FRACT_HOB = 1 << SINGLE_EXP_SHIFT;
		private const int SINGLE_EXP_BIAS = 127;

		private bool isNegative;

		private int decExponent;

		private int firstDigitIndex;
		private int nDigits;
		/// <summary>
		/// Holds the 19 decimal digits a long can have. DevelopLongDigits fills it from the end and
		/// Dtoa from index 0; firstDigitIndex and nDigits mark the span in use.
		/// </summary>
		private readonly char[] digits = new char[20];

		/// <summary>
		/// Fourteen entries keep every value, up to 5^13 = 1220703125, within int. The 27 long
		/// entries, up to 5^26, fit a long and line up with N_5_BITS.
		/// </summary>
		private static readonly int[] SMALL_5_POW = Pow5Int(14);

		private static readonly long[] LONG_5_POW = Pow5Long(27);

		// count[k] = number of bits required to represent 5^k.
		private static readonly int[] N_5_BITS = new int[] { 0, 3, 5, 7, 10, 12, 14, 17, 19, 21, 24, 26, 28, 31, 33, 35, 38, 40, 42, 45, 47, 49, 52, 54, 56, 59, 61 };

		public FloatingDecimal()
		{
		}

		/// <summary>
		/// n must be at least 1. Entry k is 5^k.
		/// </summary>
		private static int[] Pow5Int(int n)
		{
			int[] pow5 = new int[n];
			pow5[0] = 1;
			for (int i = 1; i < n; i++)
			{
				pow5[i] = pow5[i - 1] * 5;
			}
			return pow5;
		}

		private static long[] Pow5Long(int n)
		{
			long[] pow5 = new long[n];
			pow5[0] = 1;
			for (int i = 1; i < n; i++)
			{
				pow5[i] = pow5[i - 1] * 5;
			}
			return pow5;
		}

		// number of zero bits above the highest one bit.
		private static int NumberOfLeadingZeros(long v)
		{
			// Zero needs its own case because the shift loop below would never find a one bit.
			if (v == 0)
			{
				return 64;
			}
			int n = 0;
			ulong u = (ulong)v;
			for (ulong z = u; (z & 0x8000000000000000L) == 0; z <<= 1)
			{
				n++;
			}
			return n;
		}

		/// <summary>
		/// Zero needs its own case because the loop below would never end.
		/// </summary>
		private static int NumberOfTrailingZeros(long v)
		{
			if (v == 0)
			{
				return 64;
			}
			int n = 0;
			long z = v;
			while ((z & 1) == 0)
			{
				n++;
				z >>>= 1;
			}
			return n;
		}

		// given the decimal exponent
		// place lvalue going through the digits array.
		private void DevelopLongDigits(int decExponent, long lvalue, int insignificantDigits)
		{
			// lvalue must be positive, or the zero-skipping loops never end. Example: lvalue
			// 123456 with 2 insignificant digits leaves 1235 (56 rounds up) and raises decExponent
			// by 2.
			if (insignificantDigits != 0)
			{
				// Discard non-significant low-order bits, while rounding,
				// up to insignificant value.
				long pow10 = LONG_5_POW[insignificantDigits] << insignificantDigits; // 10^i == 5^i * 2^i;
				long residue = lvalue % pow10;
				lvalue /= pow10;
				decExponent += insignificantDigits;
				if (residue >= (pow10 >> 1))
				{
					// round up based on the low-order bits we're discarding
					lvalue++;
				}
			}
			int digitno = digits.Length - 1;
			int c;
			if (lvalue <= int.MaxValue)
			{
				// even easier when lvalue fits in 31 bits
				int ivalue = (int)lvalue;
				c = ivalue % 10;
				ivalue /= 10;
				while (c == 0)
				{
					decExponent++;
					c = ivalue % 10;
					ivalue /= 10;
				}
				for (; ivalue != 0; ivalue /= 10)
				{
					this.digits[digitno--] = (char)(c + '0');
					decExponent++;
					c = ivalue % 10;
				}
				this.digits[digitno] = (char)(c + '0');
			}
			else
			{
				// same algorithm as above
				// but using long arithmetic.
				c = (int)(lvalue % 10L);
				lvalue /= 10L;
				while (c == 0)
				{
					decExponent++;
					c = (int)(lvalue % 10L);
					lvalue /= 10L;
				}
				for (; lvalue != 0L; lvalue /= 10L)
				{
					this.digits[digitno--] = (char)(c + '0');
					decExponent++;
					c = (int)(lvalue % 10L);
				}
				this.digits[digitno] = (char)(c + '0');
			}
			// Result means 0.digits * 10^decExponent. For the example above the digits are "1235"
			// and decExponent is 6, so the value is 123500.
			this.decExponent = decExponent + 1;
			this.firstDigitIndex = digitno;
			this.nDigits = digits.Length - digitno;
		}

		// Calculates 5^p5 * 2^p2.
		private static System.Numerics.BigInteger Pow52(int p5, int p2)
		{
			return System.Numerics.BigInteger.Pow(5, p5) << p2;
		}

		// binExp is the binary exponent for the binary number which is composed by
		// high-order	 bits
		// of fractBits.
		// The binary number is considered to be
		// 1^(fractBits)*2^binExp.
		// nSignificantBits is the number of significant bits of the original
		// binary number. Zero low-order bits of fractBits are not considered.
		private void Dtoa(int binExp, long fractBits, int nSignificantBits, bool isCompatibleFormat)
		{
			// Examine number. Determine if it is an easy case,
			// which we can do pretty trivially using float/long conversion,
			// or whether we must do real work.
			int tailZeros = NumberOfTrailingZeros(fractBits);

			// number of significant bits of fractBits;
			int nFractBits = EXP_SHIFT + 1 - tailZeros;

			// number of significant bits of the mantissa (including hidden bit) we
			// can estimate at this point
			int nTinyBits = System.Math.Max(0, nFractBits - binExp - 1);

			// Only whole numbers (nTinyBits == 0) are finished in this branch. Values with
			// fractional bits fall through to the general algorithm.
			if (binExp <= MAX_SMALL_BIN_EXP && binExp >= MIN_SMALL_BIN_EXP
					&& nTinyBits < LONG_5_POW.Length && nFractBits + N_5_BITS[nTinyBits] < 64/*
																							 * msb
																							 * restriction
																							 */)
			{
				//
				// The simplest case wrt to double: fractBits can be represented
				// in long without losing bits.
				// This is a very common case. (Ex: 1e22 )
				//
				// We can do this:
				// take the fraction bits,
				// which are normalized.
				// (a) nTinyBits == 0: Shift left or right appropriately
				// to align the binary point at the extreme right, i.e.
				// where a long int point is expected to be. The integer
				// result is easily converted to a string.
				//
				if (nTinyBits == 0)
				{
					int insignificant;
					if (binExp > nSignificantBits)
					{
						// When the value has more integer bits than significant bits, the low
						// decimal digits carry no precision and are rounded away in
						// DevelopLongDigits.
						insignificant = InsignificantDigitsForPow2(binExp - nSignificantBits - 1);
					}
					else
					{
						insignificant = 0;
					}
					// Shifting puts the binary point at bit 0. With nTinyBits == 0 a right shift
					// drops only zero bits.
					if (binExp >= EXP_SHIFT)
					{
						fractBits <<= (binExp - EXP_SHIFT);
					}
					else
					{
						fractBits >>>= (EXP_SHIFT - binExp);
					}
					DevelopLongDigits(0, fractBits, insignificant);
					return;
				}
			}
			//
			// This is the hard case. We are going to compute large positive
			// integers B and S and integer decExp, s.t.
			// d = ( B / S )// 10^decExp
			// 1 <= B / S < 10
			// Obvious choices are:
			// decExp = floor( log10(d) )
			// B = d// 2^nTinyBits// 10^max( 0, -decExp )
			// S = 10^max( 0, decExp)// 2^nTinyBits
			// (noting that nTinyBits has already been forced to non-negative)
			// I am also going to compute a large positive integer
			// M = (1// 2^nTinyBits)// 10^max( 0, -decExp )
			// i.e. M is (1 ulp of d)// 10^decExp.
			//
			// As noted above, decExp should be floor( log10(d) ),
			// but it is only estimated and can end up off by one;
			// the first generated digit corrects for this.
			//
			int decExp = EstimateDecExp(fractBits, binExp);
			int B2, B5; // powers of 2 and powers of 5, respectively, in B
			int S2, S5; // powers of 2 and powers of 5, respectively, in S
			int M2, M5; // powers of 2 and powers of 5, respectively, in M

			B5 = System.Math.Max(0, -decExp);
			B2 = B5 + nTinyBits + binExp;

			S5 = System.Math.Max(0, decExp);
			S2 = S5 + nTinyBits;

			M5 = B5;
			M2 = B2 - nSignificantBits;

			//
			// the long integer fractBits contains the (nFractBits) interesting
			// bits from the mantissa of d ( hidden 1 added if necessary) followed
			// by (EXP_SHIFT+1-nFractBits) zeros. In the interest of compactness,
			// I will shift out those zeros before turning fractBits into a
			// BigInteger. The resulting whole number will be
			// d * 2^(nFractBits-1-binExp).
			//
			fractBits >>>= tailZeros;
			B2 -= nFractBits - 1;
			// Dividing B, S and M by the same power of two leaves the ratios unchanged and keeps
			// the numbers small.
			int common2factor = System.Math.Min(B2, S2);
			B2 -= common2factor;
			S2 -= common2factor;
			M2 -= common2factor;

			//
			// HACK!! For exact powers of two, the next smallest number
			// is only half as far away as we think (because the meaning of
			// ulp() changes at power-of-two bounds) for this reason, we
			// hack M2. Hope this works.
			//
			if (nFractBits == 1)
			{
				M2 -= 1;
			}

			// Scaling B, S and M up by the same factor keeps their ratios while making M2
			// non-negative.
			if (M2 < 0)
			{
				// oops.
				// since we cannot scale M down far enough,
				// we must scale the other values up.
				B2 -= M2;
				S2 -= M2;
				M2 = 0;
			}
			//
			// Construct, Scale, iterate.
			// Some day, we'll write a stopping test that takes
			// account of the asymmetry of the spacing of floating-point
			// numbers below perfect powers of 2
			// 26 Sept 96 is not that day.
			// So we use a symmetric test.
			//
			int ndigit = 0;
			bool low, high2;

			long lowDigitDifference;
			int q;

			//
			// Detect the special cases where all the numbers we are about
			// to compute will fit in int or long integers.
			// In these cases, we will avoid doing BigInteger arithmetic.
			//
			// binary digits needed to represent B, approx.
			int Bbits = nFractBits + B2 + ((B5 < N_5_BITS.Length) ? N_5_BITS[B5] : (B5 * 3));

			// binary digits needed to represent 10*S, approx.
			int tenSbits = S2 + 1 + (((S5 + 1) < N_5_BITS.Length) ? N_5_BITS[(S5 + 1)] : ((S5 + 1) * 3));
			if (Bbits < 64 && tenSbits < 64)
			{
				// Under 32 bits, b, s, m and 10*s all fit an int.
				if (Bbits < 32 && tenSbits < 32)
				{
					// wa-hoo! They're all ints!
					int b = ((int)fractBits * SMALL_5_POW[B5]) << B2;
					int s = SMALL_5_POW[S5] << S2;
					int m = SMALL_5_POW[M5] << M2;
					int tens = s * 10;
					//
					// Unroll the first iteration. If our decExp estimate
					// was too high, our first quotient will be zero. In this
					// case, we discard it and decrement decExp.
					//
					ndigit = 0;
					q = b / s;
					b = 10 * (b % s);
					m *= 10;
					// low means the remainder is within M of the digit already produced. high2
					// means it is within M of the next digit up. Either flag ends digit
					// generation.
					low = (b < m);
					high2 = (b + m > tens);
					if (q == 0 && !high2)
					{
						// oops. Usually ignore leading zero.
						decExp--;
					}
					else
					{
						digits[ndigit++] = (char)('0' + q);
					}
					//
					// HACK! Java spec sez that we always have at least
					// one digit after the . in either F or E form output.
					// Thus we will need more than one digit if d is an integer.
					//
					if (!isCompatibleFormat || decExp < -3 || decExp >= 8)
					{
						low = high2 = false;
					}

					while (!low && !high2)
					{
						q = b / s;
						b = 10 * (b % s);
						m *= 10;
						// If m wraps past the int range it becomes non-positive. Both flags are
						// then set, which stops the loop.
						if (m > 0L)
						{
							low = (b < m);
							high2 = (b + m > tens);
						}
						// else hack condition for roundoff...
						else
						{
							low = true;
							high2 = true;
						}
						digits[ndigit++] = (char)('0' + q);
					}
					// The sign compares twice the remainder with 10*s, meaning the remainder
					// against half a digit step. It decides the final rounding.
					lowDigitDifference = (b << 1) - tens;
				}
				else
				{
					// still good! they're all longs!
					long b = (fractBits * LONG_5_POW[B5]) << B2;
					long s = LONG_5_POW[S5] << S2;
					long m = LONG_5_POW[M5] << M2;
					long tens = s * 10L;
					//
					// Unroll the first iteration. If our decExp estimate
					// was too high, our first quotient will be zero. In this
					// case, we discard it and decrement decExp.
					//
					ndigit = 0;
					q = (int)(b / s);
					b = 10L * (b % s);
					m *= 10L;
					low = (b < m);

					high2 = (b + m > tens);
					if (q == 0 && !high2)
					{
						// oops. Usually ignore leading zero.
						decExp--;
					}
					else
					{
						digits[ndigit++] = (char)('0' + q);
					}
					//
					// HACK! Java spec sez that we always have at least
					// one digit after the . in either F or E form output.
					// Thus we will need more than one digit if d is an integer.
					//
					if (!isCompatibleFormat || decExp < -3 || decExp >= 8)
					{
						low = high2 = false;
					}

					while (!low && !high2)
					{
						q = (int)(b / s);
						b = 10 * (b % s);
						m *= 10;
						if (m > 0L)
						{
							low = (b < m);

							high2 = (b + m > tens);
						}
						// else hack condition for roundoff...
						else
						{
							low = true;
							high2 = true;
						}
						digits[ndigit++] = (char)('0' + q);
					}
					lowDigitDifference = (b << 1) - tens;
				}
			}
			else
			{
				System.Numerics.BigInteger Sval = Pow52(S5, S2);
				System.Numerics.BigInteger Bval = new System.Numerics.BigInteger(fractBits) * System.Numerics.BigInteger.Pow(5, B5) << B2;
				// Mval and tenSval carry an extra factor of ten, matching the m *= 10 and tens = s
				// * 10 of the int and long paths.
				System.Numerics.BigInteger Mval = Pow52(M5 + 1, M2 + 1);
				System.Numerics.BigInteger tenSval = Pow52(S5 + 1, S2 + 1);

				//
				// Unroll the first iteration. If our decExp estimate
				// was too high, our first quotient will be zero. In this
				// case, we discard it and decrement decExp.
				//
				ndigit = 0;
				System.Numerics.BigInteger remainder;
				q = (int)System.Numerics.BigInteger.DivRem(Bval, Sval, out remainder);
				Bval = remainder * (System.Numerics.BigInteger)10;
				/* Boolean decision */
				low = Bval.CompareTo(Mval) < 0;
				high2 = tenSval.CompareTo(Bval + Mval) <= 0;
				if (q == 0 && !high2)
				{
					// oops. Usually ignore leading zero.
					decExp--;
				}
				else
				{
					digits[ndigit++] = (char)('0' + q);
				}
				//
				// HACK! Java spec sez that we always have at least
				// one digit after the . in either F or E form output.
				// Thus we will need more than one digit if d is an integer.
				//
				if (!isCompatibleFormat || decExp < -3 || decExp >= 8)
				{
					low = high2 = false;
				}

				while (!low && !high2)
				{
					q = (int)System.Numerics.BigInteger.DivRem(Bval, Sval, out remainder);
					Bval = remainder * (System.Numerics.BigInteger)10;
					Mval *= (System.Numerics.BigInteger)10;
					low = Bval.CompareTo(Mval) < 0;
					high2 = tenSval.CompareTo(Bval + Mval) <= 0;

					digits[ndigit++] = (char)('0' + q);
				}
				if (high2 && low)
				{
					Bval <<= 1;
					lowDigitDifference = Bval.CompareTo(tenSval);
				}
				else
				{
					lowDigitDifference = 0L; // this here only for flow analysis!
				}
			}
			this.decExponent = decExp + 1;
			this.firstDigitIndex = 0;
			this.nDigits = ndigit;
			//
			// Last digit gets rounded based on stopping condition.
			//
			if (high2)
			{
				if (low)
				{
					if (lowDigitDifference == 0L)
					{
						// it's a tie!
						// choose based on which digits we like.
						if ((digits[firstDigitIndex + nDigits - 1] & 1) != 0)
						{
							Roundup();
						}
					}
					else if (lowDigitDifference > 0)
					{
						Roundup();
					}
				}
				else
				{
					Roundup();
				}
			}
		}

		/// <summary>
		/// The carry runs through trailing nines. If every digit is 9, as in 0.999e3, the result is
		/// 0.100e4.
		/// </summary>
		private void Roundup()
		{
			int i = (firstDigitIndex + nDigits - 1);
			int q = digits[i];
			if (q == '9')
			{
				while (q == '9' && i > firstDigitIndex)
				{
					digits[i] = '0';
					q = digits[--i];
				}
				if (q == '9')
				{
					// carryout! High-order 1, rest 0s, larger exp.
					decExponent += 1;
					digits[firstDigitIndex] = '1';
					return;
				}
				// else fall through.
			}
			digits[i] = (char)(q + 1);
		}

		/*
		 * returns decExp, such that 10^(decExp-1) <= 2^(binExp-1) < 10^(decExp) in
		 * most cases, may be one more. A better name would be
		 * powerOfTenThatStartsNumberWhoseLog2IsGiven.
		 */
		private static int EstimateDecExp(long fractBits, int binExp)
		{
			// obtain f as a double in range 1 <= f < 2
			double d = BitConverter.Int64BitsToDouble(EXP_ONE | (fractBits & SIGNIF_BIT_MASK));

			// return floor( (f - 1.5) * 0.289529654d + 0.176091259d +
			// (double)binExp * 0.301029995663981 );
			double r = (d - 1.5) * 0.289529654d + 0.176091259d + binExp * 0.301029995663981d;

			// r estimates log10 of the value. Its floor is then taken by inspecting the bits
			// instead of calling Math.Floor.
			long bits = BitConverter.DoubleToInt64Bits(r); // can't be
															// Double.NaN
															// here, can be 0.0,
															// -0.0,
															// +/-inf.

			int exponent = (int)((bits & EXP_BIT_MASK) >> EXP_SHIFT) - EXP_BIAS;
			bool isNegative = (SIGN_BIT_MASK & bits) != 0L;

			// If the exponent is between 0 and 51, r32 is the integer part. A negative r with a
			// fraction floors one lower, so -2.5 gives -3.
			if (exponent >= 0 && exponent < EXP_SHIFT)
			{
				// hot path
				long mask = SIGNIF_BIT_MASK >> exponent;
				int r32 = (int)((bits & SIGNIF_BIT_MASK | FRACT_HOB) >> (EXP_SHIFT - exponent));
				if (!isNegative)
				{
					return r32;
				}
				if (((mask & bits) != 0L))
				{
					return -r32 - 1;
				}
				return -r32;
			}

			// If |r| < 1, the floor is 0 for positive values and both zeros, and -1 for other
			// negatives.
			if (exponent < 0)
			{
				return (((bits & (~SIGN_BIT_MASK)) == 0L) ? 0 : (((bits & SIGN_BIT_MASK) == 0L) ? 0 : -1));
			}
			// else if( exponent >= EXP_SHIFT )

			return (int)r; // return (int)floor(r);
		}

		// number of insignificant decimal digits of 2^p2, indexed by p2
		private static readonly int[] insignificantDigitsNumber = new int[] { 0, 0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 5, 5, 5, 6, 6, 6, 6, 7, 7, 7, 8, 8, 8, 9, 9, 9, 9, 10, 10, 10, 11, 11, 11, 12, 12, 12, 12, 13, 13, 13, 14, 14, 14, 15, 15, 15, 15, 16, 16, 16, 17, 17, 17, 18, 18, 18, 19 };

		/// <summary>
		/// Returns 0 when p2 is 1 or less, or past the table.
		/// </summary>
		private static int InsignificantDigitsForPow2(int p2)
		{
			if (p2 > 1 && p2 < insignificantDigitsNumber.Length)
			{
				return insignificantDigitsNumber[p2];
			}
			return 0;
		}

		/// <summary>
		/// Output forms: decExponent 1..7 gives "123500.0", 0..-2 gives "0.01235", and anything
		/// else gives "1.235E7" or "1.235E-4". 26 chars cover sign, digits, point and exponent.
		/// </summary>
		private string GetChars()
		{
			char[] result = new char[26];
			int i = 0;
			if (isNegative)
			{
				result[0] = '-';
				i = 1;
			}
			if (decExponent > 0 && decExponent < 8)
			{
				// print digits.digits.
				int charLength = System.Math.Min(nDigits, decExponent);
				Array.Copy(digits, firstDigitIndex, result, i, charLength);
				i += charLength;
				// When there are fewer digits than integer places, zeros are padded and ".0" is
				// appended, so 1e6 prints as "1000000.0".
				if (charLength < decExponent)
				{
					charLength = decExponent - charLength;
					for (int j = 0; j < charLength; j++)
					{
						result[i + j] = '0';
					}
					i += charLength;
					result[i++] = '.';
					result[i++] = '0';
				}
				else
				{
					result[i++] = '.';
					if (charLength < nDigits)
					{
						int t = nDigits - charLength;
						Array.Copy(digits, (firstDigitIndex + charLength), result, i, t);
						i += t;
					}
					else
					{
						result[i++] = '0';
					}
				}
			}
			else if (decExponent <= 0 && decExponent > -3)
			{
				result[i++] = '0';
				result[i++] = '.';
				if (decExponent != 0)
				{
					for (int j = 0; j < -decExponent; j++)
					{
						result[i + j] = '0';
					}
					i -= decExponent;
				}
				Array.Copy(digits, firstDigitIndex, result, i, nDigits);
				i += nDigits;
			}
			else
			{
				// decExponent <= -3 || decExponent >= 8
				result[i++] = digits[firstDigitIndex];
				result[i++] = '.';
				if (nDigits > 1)
				{
					Array.Copy(digits, (firstDigitIndex + 1), result, i, nDigits - 1);
					i += nDigits - 1;
				}
				else
				{
					result[i++] = '0';
				}

				result[i++] = 'E'; // Exponent
				int e;
				if (decExponent <= 0)
				{
					result[i++] = '-';
					// 0.d * 10^decExponent equals d * 10^(decExponent-1), so decExponent -3 prints
					// as E-4.
					e = -decExponent + 1;
				}
				else
				{
					e = decExponent - 1;
				}
				// decExponent has 1, 2, or 3, digits
				if (e <= 9)
				{
					result[i++] = (char)(e + '0');
				}
				else if (e <= 99)
				{
					result[i++] = (char)(e / 10 + '0');
					result[i++] = (char)(e % 10 + '0');
				}
				else
				{
					result[i++] = (char)(e / 100 + '0');
					e %= 100;
					result[i++] = (char)(e / 10 + '0');
					result[i++] = (char)(e % 10 + '0');
				}
			}
			return new string(result, 0, i);
		}

		/// <summary>
		/// Converts the passed double to its Java toString() representation.
		/// </summary>
		/// <param name="d"> the value to be converted. </param>
		/// <returns> the double argument represented as a string. </returns>
		public static string ToJavaFormatString(double d)
		{
			if (double.IsNaN(d))
			{
				return "NaN";
			}
			if (double.IsPositiveInfinity(d))
			{
				return "Infinity";
			}
			if (double.IsNegativeInfinity(d))
			{
				return "-Infinity";
			}

			long dBits = BitConverter.DoubleToInt64Bits(d);
			bool isNegative = ((dBits & SIGN_BIT_MASK) != 0);
			long fractBits = (dBits & SIGNIF_BIT_MASK);
			int binExp = (int)((dBits & EXP_BIT_MASK) >> EXP_SHIFT);
			int nSignificantBits;

			// Zero and subnormal values.
			if (binExp == 0)
			{
				if (fractBits == 0L)
				{
					return isNegative ? "-0.0" : "0.0";
				}
				int leadingZeros = NumberOfLeadingZeros(fractBits);
				// Normalizes a subnormal so its top set bit sits at the implicit-bit position.
				// Example: fractBits 1 shifts by 52, binExp becomes -51, and after the bias it is
				// -1074.
				int shift = leadingZeros - (63 - EXP_SHIFT);
				fractBits <<= shift;
				binExp = 1 - shift;
				nSignificantBits = 64 - leadingZeros;
			}
			else
			{
				// Normal values get back the implicit leading one.
				fractBits |= FRACT_HOB;
				nSignificantBits = EXP_SHIFT + 1;
			}
			binExp -= EXP_BIAS;

			FloatingDecimal fd = new FloatingDecimal();
			fd.isNegative = isNegative;
			fd.Dtoa(binExp, fractBits, nSignificantBits, true);

			return fd.GetChars();
		}

		/// <summary>
		/// Converts the passed float to its Java toString() representation.
		/// </summary>
		/// <param name="f"> the value to be converted. </param>
		/// <returns> the float argument formatted as a string. </returns>
		public static string ToJavaFormatString(float f)
		{
			if (float.IsNaN(f))
			{
				return "NaN";
			}
			if (float.IsPositiveInfinity(f))
			{
				return "Infinity";
			}
			if (float.IsNegativeInfinity(f))
			{
				return "-Infinity";
			}

			int fBits = BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
			bool isNegative = ((fBits & int.MinValue) != 0);
			int fractBits = (fBits & 0x007FFFFF);
			int binExp = (fBits & 0x7F800000) >> SINGLE_EXP_SHIFT;
			int nSignificantBits;

			// Zero and subnormal values.
			if (binExp == 0)
			{
				if (fractBits == 0L)
				{
					return isNegative ? "-0.0" : "0.0";
				}
				// NumberOfLeadingZeros counts over 64 bits, so the 32 upper bits of the widened
				// int are removed.
				int leadingZeros = NumberOfLeadingZeros(fractBits) - 32;
				int shift = leadingZeros - (31 - SINGLE_EXP_SHIFT);
				fractBits <<= shift;
				binExp = 1 - shift;
				nSignificantBits = 32 - leadingZeros;
			}
			else
			{
				fractBits |= SINGLE_FRACT_HOB;
				nSignificantBits = SINGLE_EXP_SHIFT + 1;
			}
			binExp -= SINGLE_EXP_BIAS;

			FloatingDecimal fd = new FloatingDecimal();
			fd.isNegative = isNegative;
			// Moves the 24-bit float significand to the position of a double's 53-bit significand,
			// so the double algorithm applies unchanged.
			fd.Dtoa(binExp, (long)(fractBits) << (EXP_SHIFT - SINGLE_EXP_SHIFT), nSignificantBits, true);

			return fd.GetChars();
		}
	}
}
