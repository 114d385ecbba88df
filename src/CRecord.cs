/*
 * Defines the column indices shared by CReader and CWriter and the binary layout of one stored
 * record.
 */
namespace eWS3600 {
	class CRecord {
		public const float DELPHI1970 = 25569;
		public const int timestamp = 0;
		public const int absolute_pressure = 1;
		public const int relative_pressure = 2;
		public const int wind_speed = 3;
		public const int wind_direction = 4;
		public const int wind_gust = 5;
		public const int absolute_rainfall = 6;
		public const int relative_rainfall = 7;
		public const int indoor_temperature = 8;
		public const int outdoor_temperature = 9;
		public const int indoor_humidity = 10;
		public const int outdoor_humidity = 11;
		public const int unknown = 12;
		/// <summary>
		/// Field order is the file layout: one 8-byte double then twelve 4-byte fields, 56 bytes,
		/// which must equal recordSize because read counts records with it but reads Marshal.SizeOf
		/// bytes.
		/// </summary>
		public struct record {
			public double timestamp;
			public float absolute_pressure;
			public float relative_pressure;
			public float wind_speed;
			public uint wind_direction;
			public float wind_gust;
			public float absolute_rainfall;
			public float relative_rainfall;
			public float indoor_temperature;
			public float outdoor_temperature;
			public float indoor_humidity;
			public float outdoor_humidity;
			public uint unknown;
		};

		public static int recordSize = 56;
	}
}
