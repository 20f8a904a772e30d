namespace App.Text
{
	internal partial class StringTable
	{
		#region Methods

		/// <summary>
		/// Each accessor passes its own cache index, a start offset and a length. Entries sit back
		/// to back, so each offset is the previous offset plus the previous length, for example
		/// 29503 + 11 = 29514 for entry 751.
		/// </summary>
		public static string CachedString750()
		{return Cache[750] ?? DecodeAndCache(750, 29503, 11);}
		/// <summary>
		/// The ?? checks only for null, so a decoded empty string is stored and returned as is. A
		/// decode that yields null is attempted again on every call.
		/// </summary>
		public static string CachedString751()
		{return Cache[751] ?? DecodeAndCache(751, 29514, 9);}
		public static string CachedString752()
		{return Cache[752] ?? DecodeAndCache(752, 29523, 35);}
		public static string CachedString753()
		{return Cache[753] ?? DecodeAndCache(753, 29558, 40);}
		public static string CachedString754()
		{return Cache[754] ?? DecodeAndCache(754, 29598, 43);}
		public static string CachedString755()
		{return Cache[755] ?? DecodeAndCache(755, 29641, 52);}
		public static string CachedString756()
		{return Cache[756] ?? DecodeAndCache(756, 29693, 6);}
		public static string CachedString757()
		{return Cache[757] ?? DecodeAndCache(757, 29699, 62);}
		public static string CachedString758()
		{return Cache[758] ?? DecodeAndCache(758, 29761, 2);}
		public static string CachedString759()
		{return Cache[759] ?? DecodeAndCache(759, 29763, 6);}
		/// <summary>
		/// A length of 1 still fills its own slot, so the next entry starts at 29769 + 1 = 29770.
		/// </summary>
		public static string CachedString760()
		{return Cache[760] ?? DecodeAndCache(760, 29769, 1);}
		public static string CachedString761()
		{return Cache[761] ?? DecodeAndCache(761, 29770, 31);}
		public static string CachedString762()
		{return Cache[762] ?? DecodeAndCache(762, 29801, 84);}
		public static string CachedString763()
		{return Cache[763] ?? DecodeAndCache(763, 29885, 30);}
		public static string CachedString764()
		{return Cache[764] ?? DecodeAndCache(764, 29915, 62);}
		public static string CachedString765()
		{return Cache[765] ?? DecodeAndCache(765, 29977, 37);}
		public static string CachedString766()
		{return Cache[766] ?? DecodeAndCache(766, 30014, 47);}
		public static string CachedString767()
		{return Cache[767] ?? DecodeAndCache(767, 30061, 7);}
		public static string CachedString768()
		{return Cache[768] ?? DecodeAndCache(768, 30068, 37);}
		public static string CachedString769()
		{return Cache[769] ?? DecodeAndCache(769, 30105, 9);}
		public static string CachedString770()
		{return Cache[770] ?? DecodeAndCache(770, 30114, 36);}
		public static string CachedString771()
		{return Cache[771] ?? DecodeAndCache(771, 30150, 10);}
		public static string CachedString772()
		{return Cache[772] ?? DecodeAndCache(772, 30160, 30);}
		public static string CachedString773()
		{return Cache[773] ?? DecodeAndCache(773, 30190, 8);}
		public static string CachedString774()
		{return Cache[774] ?? DecodeAndCache(774, 30198, 37);}
		public static string CachedString775()
		{return Cache[775] ?? DecodeAndCache(775, 30235, 23);}
		/// <summary>
		/// The longest entry here: 30258 + 110 = 30368, where entry 777 begins. Changing one length
		/// shifts every later offset.
		/// </summary>
		public static string CachedString776()
		{return Cache[776] ?? DecodeAndCache(776, 30258, 110);}
		public static string CachedString777()
		{return Cache[777] ?? DecodeAndCache(777, 30368, 40);}
		public static string CachedString778()
		{return Cache[778] ?? DecodeAndCache(778, 30408, 21);}
		public static string CachedString779()
		{return Cache[779] ?? DecodeAndCache(779, 30429, 4);}
		public static string CachedString780()
		{return Cache[780] ?? DecodeAndCache(780, 30433, 11);}
		public static string CachedString781()
		{return Cache[781] ?? DecodeAndCache(781, 30444, 7);}
		public static string CachedString782()
		{return Cache[782] ?? DecodeAndCache(782, 30451, 12);}
		public static string CachedString783()
		{return Cache[783] ?? DecodeAndCache(783, 30463, 7);}
		public static string CachedString784()
		{return Cache[784] ?? DecodeAndCache(784, 30470, 9);}
		public static string CachedString785()
		{return Cache[785] ?? DecodeAndCache(785, 30479, 9);}
		public static string CachedString786()
		{return Cache[786] ?? DecodeAndCache(786, 30488, 87);}
		public static string CachedString787()
		{return Cache[787] ?? DecodeAndCache(787, 30575, 3);}
		public static string CachedString788()
		{return Cache[788] ?? DecodeAndCache(788, 30578, 8);}
		/// <summary>
		/// The block ends at 30586 + 58 = 30644.
		/// </summary>
		public static string CachedString789()
		{return Cache[789] ?? DecodeAndCache(789, 30586, 58);}

		#endregion Methods
	}
}
