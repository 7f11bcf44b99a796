using CI = System.Globalization.CultureInfo;

namespace java.sql
{
	public class Timestamp : java.util.Date, java.lang.IJavaToString
	{
		/// <summary>
		/// Constructs a Timestamp object with specific time.
		/// </summary>
		/// <param name="time">time in milliseconds</param>
		public Timestamp(long time) : base(time) {}

		///<summary>
		/// Formats this timestamp as yyyy-mm-dd hh:mm:ss.fffffffff in the default time zone.
		///</summary>
		/// <returns> the formatted timestamp </returns>
		public string JavaToString()
		{
			long time = GetTime();
			// Always 0..999, even for times before the epoch. Time -1 gives 999, and the seconds
			// are taken from -1000.
			long fracsec = ((time % 1000) + 1000 ) % 1000;
			var date = java.util.Calendar.ToLocal(time - fracsec, java.util.TimeZone.GetDefault());
			int nanos = (int)(fracsec * 1000000); // convert milliseconds to nanoseconds
			// Trailing zeros are trimmed, so 120 ms prints "12". An exact second prints "0".
			string fracString = nanos == 0 ? "0" : nanos.ToString("000000000", CI.InvariantCulture).TrimEnd('0');
			return date.Year.ToString("0000", CI.InvariantCulture) + "-" +
				date.Month.ToString("00", CI.InvariantCulture) + "-" +
				date.Day.ToString("00", CI.InvariantCulture) + " " +
				date.Hour.ToString("00", CI.InvariantCulture) + ":" +
				date.Minute.ToString("00", CI.InvariantCulture) + ":" +
				date.Second.ToString("00", CI.InvariantCulture) + "." +
				fracString;
		}
		
		public override string ToString()
		{
			return JavaToString();
		}
		
	}
}
