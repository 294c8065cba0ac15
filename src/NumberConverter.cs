/*
 * Converts boxed numbers between primitive types through a table of delegates, built once by the
 * static constructor and grouped by source type code. Convert looks up the list for the input's
 * type code, scans it for the target's type code and runs that delegate. For narrowing targets,
 * the delegate first range-checks and returns null when the value does not fit. Only long and
 * double inputs have entries, so any other input, or an unlisted pair, also yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class NumberConverter
{
	#region Classes

    /// <summary>
    /// Used the store the functions that convert one type of number to another.
    /// </summary>
    private class Converter
    {
        /// <summary>
        /// Compared with Type.GetTypeCode of the boxed input's runtime type, so a boxed int has
        /// Int32 and finds no table here.
        /// </summary>
        public TypeCode fromTypeCode; // The input type
        public TypeCode toTypeCode; // The destination type
        private ConverterFunc converterFunc; // A delegate stored which will convert the input type to the destination type

        /// <summary>
        /// Constructor that stores the two types, and a delegate that does the conversion on one number to the other
        /// </summary>
        /// <param name="fromTypeCode">Type of input number</param>
        /// <param name="toTypeCode">Type of output number</param>
        /// <param name="func">Function that takes one number and converts it to another</param>
        public Converter(TypeCode fromTypeCode, TypeCode toTypeCode, ConverterFunc func)
        {
            this.fromTypeCode = fromTypeCode;
            this.toTypeCode = toTypeCode;
            this.converterFunc = func;
        }

        /// <summary>
        /// Run the conversion function for this converter
        /// </summary>
        /// <param name="input">Number to convert</param>
        /// <returns></returns>
        public object Convert(object input)
        {
            return converterFunc(input);
        }

    }

    /// <summary>
    /// Takes and returns object, so every result is boxed and null can signal failure.
    /// </summary>
    private delegate object ConverterFunc(object input);
	#endregion Classes

    #region Static variables

    // Unoptimized converters - this has O(N) conversion performance, so it needs to be optimized into the next structure
    private static List<Converter> converters;
    // Optimized converters - Key: The from input type code, Value: All possible outputs usign that input
    private static Dictionary<TypeCode, List<Converter>> optimizedConverters;

    #endregion Static variables

    #region Static constructor

    /// <summary>
    /// This is where all the converter routines are declared so that they can be looked up.  The built in C# System.Convert uses
    /// a SLOW inefficient series of If/Else statements to determine which numeric conversion process to use.  This uses a Dictionary
    /// to save time and can then detemrine much much faster which conversion process to use.
    /// </summary>
    static NumberConverter()
    {
		// Shorten the syntax because we must do so many conversions
        TypeCode Inum = TypeCode.Int64;
        TypeCode Unum = TypeCode.UInt64;
        TypeCode Snum = TypeCode.Int16;
        TypeCode Iword = TypeCode.Int32;
        TypeCode Uword = TypeCode.UInt32;
        TypeCode Sword = TypeCode.UInt16;
        TypeCode Ibyte = TypeCode.SByte;
        TypeCode Ubyte = TypeCode.Byte;
        TypeCode Fsingle = TypeCode.Single;
        TypeCode Fdouble = TypeCode.Double;

        // Entries must be added before the grouping loop below, which copies them into
        // optimizedConverters; a converter added after it is never found.
        converters = new List<Converter>();

        // All the numeric conversion routines are stored here
		
		converters.Add( new Converter(Inum, Inum, (object input) => { return input; }) ); // Nothing to do
		// Like the long entry above, this identity entry returns the very object passed in.
		converters.Add( new Converter(Fdouble, Fdouble, (object input) => { return input; }) ); // Nothing to do
		// Narrowing from long is range-checked first: 3000000000L to int yields null, and 42L to
		// byte yields 42.
		converters.Add( IntDownConverter<long>(Inum, Iword, int.MinValue, int.MaxValue, (object input) => { return System.Convert.ToInt32((long) input); }) );
		converters.Add( IntDownConverter<long>(Inum, Uword, uint.MinValue, uint.MaxValue, (object input) => { return System.Convert.ToUInt32((long) input); }) );
		converters.Add( IntDownConverter<long>(Inum, Snum, short.MinValue, short.MaxValue, (object input) => { return System.Convert.ToInt16((long) input); }) );
		converters.Add( IntDownConverter<long>(Inum, Sword, ushort.MinValue, ushort.MaxValue, (object input) => { return System.Convert.ToUInt16((long) input); }) );
		converters.Add( IntDownConverter<long>(Inum, Ibyte, sbyte.MinValue, sbyte.MaxValue, (object input) => { return System.Convert.ToSByte((long) input); }) );
		converters.Add( IntDownConverter<long>(Inum, Ubyte, byte.MinValue, byte.MaxValue, (object input) => { return System.Convert.ToByte((long) input); }) );
		
		// Negative longs give null; zero and above always fit in ulong.
		converters.Add( new Converter(Inum, Unum, (object input) => { return (long) input < 0 ? null : (object) System.Convert.ToUInt64((long) input); }) );
		// Long to float and double has no range check, only rounding: 16777217 becomes 16777216f,
		// and 9007199254740993 becomes 9007199254740992.0.
		converters.Add( new Converter(Inum, Fsingle, (object input) => { return System.Convert.ToSingle((long) input); }) );
		converters.Add( new Converter(Inum, Fdouble, (object input) => { return System.Convert.ToDouble((long) input); }) );
		
		// Double inputs are range-checked on the unrounded value, then System.Convert rounds half
		// to even: 2.5 to int gives 2, 3.5 gives 4, and 127.4 to sbyte passes and gives 127.
		converters.Add( IntDownConverter<double>(Fdouble, Inum, long.MinValue, long.MaxValue, (object input) => { return System.Convert.ToInt64((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Unum, ulong.MinValue, ulong.MaxValue, (object input) => { return System.Convert.ToUInt64((double) input); }) );
		// NaN compares below every double and infinities fall outside the bounds, so these integer
		// targets return null for them.
		converters.Add( IntDownConverter<double>(Fdouble, Iword, int.MinValue, int.MaxValue, (object input) => { return System.Convert.ToInt32((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Uword, uint.MinValue, uint.MaxValue, (object input) => { return System.Convert.ToUInt32((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Snum, short.MinValue, short.MaxValue, (object input) => { return System.Convert.ToInt16((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Sword, ushort.MinValue, ushort.MaxValue, (object input) => { return System.Convert.ToUInt16((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Ibyte, sbyte.MinValue, sbyte.MaxValue, (object input) => { return System.Convert.ToSByte((double) input); }) );
		converters.Add( IntDownConverter<double>(Fdouble, Ubyte, byte.MinValue, byte.MaxValue, (object input) => { return System.Convert.ToByte((double) input); }) );
		// No range check for double to float: values beyond float's range become infinity, and NaN
		// stays NaN.
		converters.Add( new Converter(Fdouble, Fsingle, (object input) => { return System.Convert.ToSingle((double) input); }) );
		
		// This converts all the unoptimized converters into an optimized structure for faster lookups
		optimizedConverters = new Dictionary<TypeCode, List<Converter>>();
		// Groups entries by source type code, keeping declaration order; the Int64 and Double
		// lists end up with ten converters each.
		foreach (Converter c in converters)
		{
			List<Converter> optimizedFromConverters;
			if(!optimizedConverters.TryGetValue(c.fromTypeCode, out optimizedFromConverters))
			{
				optimizedFromConverters = new List<Converter>();
				optimizedConverters[ c.fromTypeCode ] = optimizedFromConverters;
			}
			optimizedFromConverters.Add( c );
		}
    }

    /// <summary>
    /// Wraps func in a min/max check done in T, the input's own type; min and max are converted to
    /// T at each call site, e.g. uint.MinValue becomes 0L. Returning null on failure lets Convert
    /// pass it straight through.
    /// </summary>
    private static Converter IntDownConverter<T>(TypeCode fromTypeCode, TypeCode toTypeCode, T min, T max, ConverterFunc func) where T : IComparable
    {
        return new Converter(fromTypeCode, toTypeCode, (object input)=> 
        {
            T inputT = (T)input;
            // Bounds are inclusive: a long of 255 passes for byte, while 256 and -1 return null.
            if(inputT.CompareTo(min) < 0 || inputT.CompareTo(max) > 0) {
                return null;
            }
            try { return func(input); } catch (OverflowException) { return null; }
        });
    }

    #endregion Static constructor


    #region Public interface

    /// <summary>
    /// Convert_ number_ to one of the primitive types .NET numeric type.  Returns null instead of overflowing.
    /// This is a faster version of the hideously slow System.Convert
    /// </summary>
    /// <param name="input">Input number to convert (must be the object form of any numeric primative data type)</param>
    /// <param name="toType">Destination type (must be the destination as the type object)</param>
    /// <returns>Resulting converted number, null if the conversion can't convert it properly (overflow, etc)</returns>
    public static object Convert(object input, Type toType)
    {
		if(input == null)
		{
			// null is null
			return null;
		}
		
        // The runtime type decides the source: a boxed int, float or decimal has no list and
        // returns null, even though IsNumeric reports int and float as numeric.
        TypeCode fromTypeCode = Type.GetTypeCode(input.GetType());
		List<Converter> converters;
        if(!optimizedConverters.TryGetValue(fromTypeCode, out converters)) // Lookup based on input type
        {
			// Input isn't in our list of converters, we can't handle converting it
			return null;
        }
		
        // An enum target maps to its underlying type code, so the result is the plain number, not
        // an enum value; a null toType gives TypeCode.Empty and matches nothing.
        TypeCode toTypeCode = Type.GetTypeCode(toType);
		for(int i=0; i<converters.Count; ++i) // We won't have many of these, so just a linear search here to see if we have the right converter
		{
			Converter converter = converters[i];
			// The first match in declaration order wins; each pair appears once, so order does not
			// change results.
			if(converter.toTypeCode == toTypeCode)
			{
				return converter.Convert(input); // Use the delegate to convert the input number to the output number
			}
		}
        // A null result does not say whether the pair is unsupported or the value was out of
        // range.
        return null; // Not found, so return null to indicate we can't do it
    }

    /// <summary>
    /// Indicates if a Type is a primitive/simple numeric data type or not
    /// </summary>
    /// <param name="type">Type to check</param>
    /// <returns>true if type given represents a numeric type, false otherwise</returns>
    public static bool IsNumeric(Type type)
    {
        // Covers the ten integral and floating types; Decimal, Char and Boolean give false, and an
        // enum type reports its underlying integral type, so it gives true.
        TypeCode tc = Type.GetTypeCode(type);
        switch (tc)
        {
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
                return true;
            default:
                return false;
        }
    }

    #endregion Public interface
}
