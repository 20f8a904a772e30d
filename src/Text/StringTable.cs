/*
 * Turns byte ranges of one shared UTF-8 buffer into strings on demand and keeps each result. Each
 * public getter owns one slot of Cache and one fixed offset-and-length slice of EncodedData. On
 * the first call its slot is null, so it calls DecodeAndCache, which decodes the slice, stores the
 * string in that slot and returns it. Later calls return the stored instance without reading the
 * bytes again. Both static arrays must be assigned before any getter runs, and nothing here clears
 * a slot once it is filled. Within each run of getters the slices sit end to end, each starting
 * where the previous one stops.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace App.Text
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Byte buffer that every slice is read from. The offsets and lengths passed to
        /// DecodeAndCache are byte positions in it, not character counts. It has no initializer
        /// here, so it must be set before the first getter call. The GetString getters read up to
        /// byte 23511 and CachedString789 reads up to byte 30643, so the array needs at least 30644
        /// bytes for all of them to work. A shorter array makes Encoding.GetString throw
        /// ArgumentOutOfRangeException for any slice past its end.
        /// </summary>
        internal static byte[] EncodedData;
        /// <summary>
        /// Holds one decoded string per slot, indexed by the number each getter passes to
        /// DecodeAndCache. A null entry means the slot is not decoded yet; any non-null entry,
        /// including an empty string, is returned unchanged. The highest slot used is 789, so the
        /// array needs a length of at least 790, or CachedString789 throws
        /// IndexOutOfRangeException. A null array makes every getter throw NullReferenceException.
        /// </summary>
        internal static string[] Cache;

        /// <summary>
        /// Slow path shared by every getter, reached only when the getter found its slot null. The
        /// caller must pass the same index it checked, because the result is written to
        /// Cache[index]. A mismatched index would fill another getter's slot and leave its own slot
        /// null, so it would decode again on every call. If two threads reach an empty slot at the
        /// same time, both may decode; each stores an equal string and the later write wins.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            // length counts bytes, so the string can be shorter than length when the slice holds
            // multi-byte UTF-8 sequences. For example, 3 bytes that form one character give a
            // 1-character string. Encoding.UTF8 turns invalid or cut-off sequences into U+FFFD
            // replacement characters instead of throwing. A slice boundary must therefore fall
            // between whole characters for its text to come out intact. A zero length yields an
            // empty, non-null string.
            string value = System.Text.Encoding.UTF8.GetString(EncodedData, offset, length);
            // Storing the value before returning is what makes later calls cheap: on the next call
            // the getter's ?? sees a non-null value and skips decoding. Strings are immutable, so
            // giving the same cached instance to every caller cannot let one caller change what
            // another sees.
            Cache[index] = value;
            // Returns the value just stored, so the first call gets the same result as every later
            // cached call.
            return value;
        }

        /// <summary>
        /// Slot 0 reads the first 3 bytes of EncodedData, bytes 0 to 2. GetString1 begins at byte
        /// 3, where this slice ends.
        /// </summary>
        public static string GetString0()
        {
            // The ?? operator calls DecodeAndCache only when Cache[0] is null. On a single thread
            // each slot is therefore decoded at most once, and never again after a non-null value
            // is stored.
            return Cache[0] ?? DecodeAndCache(0, 0, 3);
        }

        /// <summary>
        /// Offset 3 plus length 16 gives 19, the offset GetString2 uses. The slices are packed with
        /// no gap or overlap, so bytes 3 to 18 belong to this slot only.
        /// </summary>
        public static string GetString1()
        {
            return Cache[1] ?? DecodeAndCache(1, 3, 16);
        }

        /// <summary>
        /// Slot 2 covers bytes 19 to 57, which is 39 bytes; 19 + 39 = 58 is where GetString3
        /// starts.
        /// </summary>
        public static string GetString2()
        {
            return Cache[2] ?? DecodeAndCache(2, 19, 39);
        }

        public static string GetString3()
        {
            return Cache[3] ?? DecodeAndCache(3, 58, 14);
        }

        public static string GetString4()
        {
            return Cache[4] ?? DecodeAndCache(4, 72, 4);
        }

        public static string GetString5()
        {
            return Cache[5] ?? DecodeAndCache(5, 76, 5);
        }

        /// <summary>
        /// Length 0 makes this slice empty. DecodeAndCache returns an empty string, which is
        /// non-null, so it is cached and later calls return it without decoding.
        /// </summary>
        public static string GetString6()
        {
            return Cache[6] ?? DecodeAndCache(6, 81, 0);
        }

        /// <summary>
        /// Starts at the same offset, 81, as GetString6 because that slice used no bytes. The two
        /// do not overlap: this slice covers bytes 81 to 104 and ends where GetString8 begins at
        /// 105.
        /// </summary>
        public static string GetString7()
        {
            return Cache[7] ?? DecodeAndCache(7, 81, 24);
        }

        public static string GetString8()
        {
            return Cache[8] ?? DecodeAndCache(8, 105, 10);
        }

        public static string GetString9()
        {
            return Cache[9] ?? DecodeAndCache(9, 115, 8);
        }

        public static string GetString10()
        {
            return Cache[10] ?? DecodeAndCache(10, 123, 23);
        }

        public static string GetString11()
        {
            return Cache[11] ?? DecodeAndCache(11, 146, 8);
        }

        public static string GetString12()
        {
            return Cache[12] ?? DecodeAndCache(12, 154, 9);
        }

        public static string GetString13()
        {
            return Cache[13] ?? DecodeAndCache(13, 163, 24);
        }

        public static string GetString14()
        {
            return Cache[14] ?? DecodeAndCache(14, 187, 5);
        }

        public static string GetString15()
        {
            return Cache[15] ?? DecodeAndCache(15, 192, 18);
        }

        public static string GetString16()
        {
            return Cache[16] ?? DecodeAndCache(16, 210, 2);
        }

        public static string GetString17()
        {
            return Cache[17] ?? DecodeAndCache(17, 212, 2);
        }

        /// <summary>
        /// Covers bytes 214 to 227; 214 + 14 = 228, the start of GetString19. Each offset in a run
        /// is the running sum of the lengths before it. Changing one length here would therefore
        /// mean shifting every later offset in the run.
        /// </summary>
        public static string GetString18()
        {
            return Cache[18] ?? DecodeAndCache(18, 214, 14);
        }

        public static string GetString19()
        {
            return Cache[19] ?? DecodeAndCache(19, 228, 7);
        }

        public static string GetString20()
        {
            return Cache[20] ?? DecodeAndCache(20, 235, 5);
        }

        public static string GetString21()
        {
            return Cache[21] ?? DecodeAndCache(21, 240, 6);
        }

        public static string GetString22()
        {
            return Cache[22] ?? DecodeAndCache(22, 246, 3);
        }

        public static string GetString23()
        {
            return Cache[23] ?? DecodeAndCache(23, 249, 3);
        }

        public static string GetString24()
        {
            return Cache[24] ?? DecodeAndCache(24, 252, 5);
        }

        public static string GetString25()
        {
            return Cache[25] ?? DecodeAndCache(25, 257, 16);
        }

        public static string GetString26()
        {
            return Cache[26] ?? DecodeAndCache(26, 273, 12);
        }

        public static string GetString27()
        {
            return Cache[27] ?? DecodeAndCache(27, 285, 16);
        }

        /// <summary>
        /// Offsets 285, 301 and 317 for GetString27 to GetString29 step by 16 because each of those
        /// slices is 16 bytes long. The three end at 332, and GetString30 starts at 333.
        /// </summary>
        public static string GetString28()
        {
            return Cache[28] ?? DecodeAndCache(28, 301, 16);
        }

        public static string GetString29()
        {
            return Cache[29] ?? DecodeAndCache(29, 317, 16);
        }

        public static string GetString30()
        {
            return Cache[30] ?? DecodeAndCache(30, 333, 14);
        }

        public static string GetString31()
        {
            return Cache[31] ?? DecodeAndCache(31, 347, 7);
        }

        public static string GetString32()
        {
            return Cache[32] ?? DecodeAndCache(32, 354, 19);
        }

        /// <summary>
        /// 20 bytes from 373, ending at 392; GetString34 picks up at 393.
        /// </summary>
        public static string GetString33()
        {
            return Cache[33] ?? DecodeAndCache(33, 373, 20);
        }

        public static string GetString34()
        {
            return Cache[34] ?? DecodeAndCache(34, 393, 3);
        }

        public static string GetString35()
        {
            return Cache[35] ?? DecodeAndCache(35, 396, 29);
        }

        public static string GetString36()
        {
            return Cache[36] ?? DecodeAndCache(36, 425, 15);
        }

        public static string GetString37()
        {
            return Cache[37] ?? DecodeAndCache(37, 440, 11);
        }

        public static string GetString38()
        {
            return Cache[38] ?? DecodeAndCache(38, 451, 46);
        }

        /// <summary>
        /// 17 bytes at 497 reach byte 513, and 514 is GetString40's offset.
        /// </summary>
        public static string GetString39()
        {
            return Cache[39] ?? DecodeAndCache(39, 497, 17);
        }

        public static string GetString40()
        {
            return Cache[40] ?? DecodeAndCache(40, 514, 35);
        }

        public static string GetString41()
        {
            return Cache[41] ?? DecodeAndCache(41, 549, 9);
        }

        public static string GetString42()
        {
            return Cache[42] ?? DecodeAndCache(42, 558, 5);
        }

        public static string GetString43()
        {
            return Cache[43] ?? DecodeAndCache(43, 563, 4);
        }

        public static string GetString44()
        {
            return Cache[44] ?? DecodeAndCache(44, 567, 8);
        }

        public static string GetString45()
        {
            return Cache[45] ?? DecodeAndCache(45, 575, 10);
        }

        public static string GetString46()
        {
            return Cache[46] ?? DecodeAndCache(46, 585, 9);
        }

        public static string GetString47()
        {
            return Cache[47] ?? DecodeAndCache(47, 594, 14);
        }

        public static string GetString48()
        {
            return Cache[48] ?? DecodeAndCache(48, 608, 11);
        }

        public static string GetString49()
        {
            return Cache[49] ?? DecodeAndCache(49, 619, 17);
        }

        /// <summary>
        /// Slot 50 reads bytes 636 to 651; the next getter's offset, 652, equals 636 + 16.
        /// </summary>
        public static string GetString50()
        {
            return Cache[50] ?? DecodeAndCache(50, 636, 16);
        }

        public static string GetString51()
        {
            return Cache[51] ?? DecodeAndCache(51, 652, 6);
        }

        public static string GetString52()
        {
            return Cache[52] ?? DecodeAndCache(52, 658, 17);
        }

        public static string GetString53()
        {
            return Cache[53] ?? DecodeAndCache(53, 675, 12);
        }

        public static string GetString54()
        {
            return Cache[54] ?? DecodeAndCache(54, 687, 5);
        }

        /// <summary>
        /// A 51-byte slice covering bytes 692 to 742; GetString56 starts at 743.
        /// </summary>
        public static string GetString55()
        {
            return Cache[55] ?? DecodeAndCache(55, 692, 51);
        }

        public static string GetString56()
        {
            return Cache[56] ?? DecodeAndCache(56, 743, 14);
        }

        public static string GetString57()
        {
            return Cache[57] ?? DecodeAndCache(57, 757, 21);
        }

        /// <summary>
        /// 46 bytes from 778; 778 + 46 = 824 is GetString59's offset.
        /// </summary>
        public static string GetString58()
        {
            return Cache[58] ?? DecodeAndCache(58, 778, 46);
        }

        public static string GetString59()
        {
            return Cache[59] ?? DecodeAndCache(59, 824, 16);
        }

        public static string GetString60()
        {
            return Cache[60] ?? DecodeAndCache(60, 840, 13);
        }

        public static string GetString61()
        {
            return Cache[61] ?? DecodeAndCache(61, 853, 25);
        }

        public static string GetString62()
        {
            return Cache[62] ?? DecodeAndCache(62, 878, 15);
        }

        public static string GetString63()
        {
            return Cache[63] ?? DecodeAndCache(63, 893, 11);
        }

        public static string GetString64()
        {
            return Cache[64] ?? DecodeAndCache(64, 904, 15);
        }

        public static string GetString65()
        {
            return Cache[65] ?? DecodeAndCache(65, 919, 13);
        }

        public static string GetString66()
        {
            return Cache[66] ?? DecodeAndCache(66, 932, 14);
        }

        public static string GetString67()
        {
            return Cache[67] ?? DecodeAndCache(67, 946, 20);
        }

        public static string GetString68()
        {
            return Cache[68] ?? DecodeAndCache(68, 966, 6);
        }

        public static string GetString69()
        {
            return Cache[69] ?? DecodeAndCache(69, 972, 46);
        }

        /// <summary>
        /// Covers bytes 1018 to 1055; 1018 + 38 = 1056 is where the long slice of GetString71
        /// starts.
        /// </summary>
        public static string GetString70()
        {
            return Cache[70] ?? DecodeAndCache(70, 1018, 38);
        }

        /// <summary>
        /// At 353 bytes, covering bytes 1056 to 1408, this is the longest slice in the table. The
        /// first call decodes it in a single GetString call, and later calls serve it from
        /// Cache[71] like the short slices. GetString72 follows at 1409.
        /// </summary>
        public static string GetString71()
        {
            return Cache[71] ?? DecodeAndCache(71, 1056, 353);
        }

        public static string GetString72()
        {
            return Cache[72] ?? DecodeAndCache(72, 1409, 13);
        }

        /// <summary>
        /// 112 bytes, 1422 to 1533; GetString74 begins at 1534.
        /// </summary>
        public static string GetString73()
        {
            return Cache[73] ?? DecodeAndCache(73, 1422, 112);
        }

        public static string GetString74()
        {
            return Cache[74] ?? DecodeAndCache(74, 1534, 16);
        }

        public static string GetString75()
        {
            return Cache[75] ?? DecodeAndCache(75, 1550, 6);
        }

        /// <summary>
        /// GetString75, this method and GetString77 each take 6 bytes, at 1550, 1556 and 1562.
        /// Together they cover bytes 1550 to 1567, and GetString78 starts at 1568. Equal lengths do
        /// not make the slots share data; each has its own bytes and its own cache entry.
        /// </summary>
        public static string GetString76()
        {
            return Cache[76] ?? DecodeAndCache(76, 1556, 6);
        }

        public static string GetString77()
        {
            return Cache[77] ?? DecodeAndCache(77, 1562, 6);
        }

        public static string GetString78()
        {
            return Cache[78] ?? DecodeAndCache(78, 1568, 70);
        }

        public static string GetString79()
        {
            return Cache[79] ?? DecodeAndCache(79, 1638, 69);
        }

        public static string GetString80()
        {
            return Cache[80] ?? DecodeAndCache(80, 1707, 37);
        }

        /// <summary>
        /// 115 bytes, from 1744 up to 1858; GetString82 begins at 1859.
        /// </summary>
        public static string GetString81()
        {
            return Cache[81] ?? DecodeAndCache(81, 1744, 115);
        }

        public static string GetString82()
        {
            return Cache[82] ?? DecodeAndCache(82, 1859, 39);
        }

        public static string GetString83()
        {
            return Cache[83] ?? DecodeAndCache(83, 1898, 8);
        }

        public static string GetString84()
        {
            return Cache[84] ?? DecodeAndCache(84, 1906, 40);
        }

        public static string GetString85()
        {
            return Cache[85] ?? DecodeAndCache(85, 1946, 19);
        }

        public static string GetString86()
        {
            return Cache[86] ?? DecodeAndCache(86, 1965, 28);
        }

        /// <summary>
        /// Covers bytes 1993 to 2001; 1993 + 9 = 2002, GetString88's offset.
        /// </summary>
        public static string GetString87()
        {
            return Cache[87] ?? DecodeAndCache(87, 1993, 9);
        }

        public static string GetString88()
        {
            return Cache[88] ?? DecodeAndCache(88, 2002, 4);
        }

        public static string GetString89()
        {
            return Cache[89] ?? DecodeAndCache(89, 2006, 3);
        }

        public static string GetString90()
        {
            return Cache[90] ?? DecodeAndCache(90, 2009, 33);
        }

        public static string GetString91()
        {
            return Cache[91] ?? DecodeAndCache(91, 2042, 26);
        }

        public static string GetString92()
        {
            return Cache[92] ?? DecodeAndCache(92, 2068, 13);
        }

        /// <summary>
        /// 7 bytes at 2081; the next slice starts at 2088.
        /// </summary>
        public static string GetString93()
        {
            return Cache[93] ?? DecodeAndCache(93, 2081, 7);
        }

        public static string GetString94()
        {
            return Cache[94] ?? DecodeAndCache(94, 2088, 16);
        }

        public static string GetString95()
        {
            return Cache[95] ?? DecodeAndCache(95, 2104, 19);
        }

        public static string GetString96()
        {
            return Cache[96] ?? DecodeAndCache(96, 2123, 5);
        }

        public static string GetString97()
        {
            return Cache[97] ?? DecodeAndCache(97, 2128, 5);
        }

        public static string GetString98()
        {
            return Cache[98] ?? DecodeAndCache(98, 2133, 9);
        }

        /// <summary>
        /// First of a run of fixed 100-byte slices that lasts through GetString290: 192 slots
        /// covering bytes 2142 to 21341. In this run the offset of slot k is 2142 + (k - 99) × 100.
        /// For example, slot 99 gives 2142 and slot 290 gives 2142 + 191 × 100 = 21242.
        /// </summary>
        public static string GetString99()
        {
            return Cache[99] ?? DecodeAndCache(99, 2142, 100);
        }

        /// <summary>
        /// 2142 + 1 × 100 = 2242, which matches the run formula. Each 100-byte slice is decoded on
        /// its own. If a multi-byte character were split across the boundary with a neighbouring
        /// slice, both sides would decode to replacement characters, and joining the two strings
        /// afterwards would not bring it back.
        /// </summary>
        public static string GetString100()
        {
            return Cache[100] ?? DecodeAndCache(100, 2242, 100);
        }

        public static string GetString101()
        {
            return Cache[101] ?? DecodeAndCache(101, 2342, 100);
        }

        public static string GetString102()
        {
            return Cache[102] ?? DecodeAndCache(102, 2442, 100);
        }

        public static string GetString103()
        {
            return Cache[103] ?? DecodeAndCache(103, 2542, 100);
        }

        public static string GetString104()
        {
            return Cache[104] ?? DecodeAndCache(104, 2642, 100);
        }

        public static string GetString105()
        {
            return Cache[105] ?? DecodeAndCache(105, 2742, 100);
        }

        public static string GetString106()
        {
            return Cache[106] ?? DecodeAndCache(106, 2842, 100);
        }

        public static string GetString107()
        {
            return Cache[107] ?? DecodeAndCache(107, 2942, 100);
        }

        public static string GetString108()
        {
            return Cache[108] ?? DecodeAndCache(108, 3042, 100);
        }

        /// <summary>
        /// Slot 109: 2142 + 10 × 100 = 3142, so it covers bytes 3142 to 3241.
        /// </summary>
        public static string GetString109()
        {
            return Cache[109] ?? DecodeAndCache(109, 3142, 100);
        }

        public static string GetString110()
        {
            return Cache[110] ?? DecodeAndCache(110, 3242, 100);
        }

        public static string GetString111()
        {
            return Cache[111] ?? DecodeAndCache(111, 3342, 100);
        }

        public static string GetString112()
        {
            return Cache[112] ?? DecodeAndCache(112, 3442, 100);
        }

        public static string GetString113()
        {
            return Cache[113] ?? DecodeAndCache(113, 3542, 100);
        }

        public static string GetString114()
        {
            return Cache[114] ?? DecodeAndCache(114, 3642, 100);
        }

        public static string GetString115()
        {
            return Cache[115] ?? DecodeAndCache(115, 3742, 100);
        }

        public static string GetString116()
        {
            return Cache[116] ?? DecodeAndCache(116, 3842, 100);
        }

        public static string GetString117()
        {
            return Cache[117] ?? DecodeAndCache(117, 3942, 100);
        }

        public static string GetString118()
        {
            return Cache[118] ?? DecodeAndCache(118, 4042, 100);
        }

        public static string GetString119()
        {
            return Cache[119] ?? DecodeAndCache(119, 4142, 100);
        }

        public static string GetString120()
        {
            return Cache[120] ?? DecodeAndCache(120, 4242, 100);
        }

        public static string GetString121()
        {
            return Cache[121] ?? DecodeAndCache(121, 4342, 100);
        }

        public static string GetString122()
        {
            return Cache[122] ?? DecodeAndCache(122, 4442, 100);
        }

        public static string GetString123()
        {
            return Cache[123] ?? DecodeAndCache(123, 4542, 100);
        }

        public static string GetString124()
        {
            return Cache[124] ?? DecodeAndCache(124, 4642, 100);
        }

        public static string GetString125()
        {
            return Cache[125] ?? DecodeAndCache(125, 4742, 100);
        }

        public static string GetString126()
        {
            return Cache[126] ?? DecodeAndCache(126, 4842, 100);
        }

        public static string GetString127()
        {
            return Cache[127] ?? DecodeAndCache(127, 4942, 100);
        }

        /// <summary>
        /// 2142 + 29 × 100 = 5042. The slice ends at 5141, one byte before GetString129's offset of
        /// 5142.
        /// </summary>
        public static string GetString128()
        {
            return Cache[128] ?? DecodeAndCache(128, 5042, 100);
        }

        public static string GetString129()
        {
            return Cache[129] ?? DecodeAndCache(129, 5142, 100);
        }

        public static string GetString130()
        {
            return Cache[130] ?? DecodeAndCache(130, 5242, 100);
        }

        public static string GetString131()
        {
            return Cache[131] ?? DecodeAndCache(131, 5342, 100);
        }

        public static string GetString132()
        {
            return Cache[132] ?? DecodeAndCache(132, 5442, 100);
        }

        public static string GetString133()
        {
            return Cache[133] ?? DecodeAndCache(133, 5542, 100);
        }

        public static string GetString134()
        {
            return Cache[134] ?? DecodeAndCache(134, 5642, 100);
        }

        public static string GetString135()
        {
            return Cache[135] ?? DecodeAndCache(135, 5742, 100);
        }

        public static string GetString136()
        {
            return Cache[136] ?? DecodeAndCache(136, 5842, 100);
        }

        public static string GetString137()
        {
            return Cache[137] ?? DecodeAndCache(137, 5942, 100);
        }

        public static string GetString138()
        {
            return Cache[138] ?? DecodeAndCache(138, 6042, 100);
        }

        public static string GetString139()
        {
            return Cache[139] ?? DecodeAndCache(139, 6142, 100);
        }

        public static string GetString140()
        {
            return Cache[140] ?? DecodeAndCache(140, 6242, 100);
        }

        public static string GetString141()
        {
            return Cache[141] ?? DecodeAndCache(141, 6342, 100);
        }

        public static string GetString142()
        {
            return Cache[142] ?? DecodeAndCache(142, 6442, 100);
        }

        public static string GetString143()
        {
            return Cache[143] ?? DecodeAndCache(143, 6542, 100);
        }

        public static string GetString144()
        {
            return Cache[144] ?? DecodeAndCache(144, 6642, 100);
        }

        public static string GetString145()
        {
            return Cache[145] ?? DecodeAndCache(145, 6742, 100);
        }

        public static string GetString146()
        {
            return Cache[146] ?? DecodeAndCache(146, 6842, 100);
        }

        public static string GetString147()
        {
            return Cache[147] ?? DecodeAndCache(147, 6942, 100);
        }

        /// <summary>
        /// Offset 7042 = 2142 + 49 × 100, so this is the 50th slice of the fixed run.
        /// </summary>
        public static string GetString148()
        {
            return Cache[148] ?? DecodeAndCache(148, 7042, 100);
        }

        public static string GetString149()
        {
            return Cache[149] ?? DecodeAndCache(149, 7142, 100);
        }

        public static string GetString150()
        {
            return Cache[150] ?? DecodeAndCache(150, 7242, 100);
        }

        public static string GetString151()
        {
            return Cache[151] ?? DecodeAndCache(151, 7342, 100);
        }

        public static string GetString152()
        {
            return Cache[152] ?? DecodeAndCache(152, 7442, 100);
        }

        public static string GetString153()
        {
            return Cache[153] ?? DecodeAndCache(153, 7542, 100);
        }

        public static string GetString154()
        {
            return Cache[154] ?? DecodeAndCache(154, 7642, 100);
        }

        public static string GetString155()
        {
            return Cache[155] ?? DecodeAndCache(155, 7742, 100);
        }

        public static string GetString156()
        {
            return Cache[156] ?? DecodeAndCache(156, 7842, 100);
        }

        public static string GetString157()
        {
            return Cache[157] ?? DecodeAndCache(157, 7942, 100);
        }

        public static string GetString158()
        {
            return Cache[158] ?? DecodeAndCache(158, 8042, 100);
        }

        public static string GetString159()
        {
            return Cache[159] ?? DecodeAndCache(159, 8142, 100);
        }

        public static string GetString160()
        {
            return Cache[160] ?? DecodeAndCache(160, 8242, 100);
        }

        public static string GetString161()
        {
            return Cache[161] ?? DecodeAndCache(161, 8342, 100);
        }

        public static string GetString162()
        {
            return Cache[162] ?? DecodeAndCache(162, 8442, 100);
        }

        public static string GetString163()
        {
            return Cache[163] ?? DecodeAndCache(163, 8542, 100);
        }

        public static string GetString164()
        {
            return Cache[164] ?? DecodeAndCache(164, 8642, 100);
        }

        public static string GetString165()
        {
            return Cache[165] ?? DecodeAndCache(165, 8742, 100);
        }

        public static string GetString166()
        {
            return Cache[166] ?? DecodeAndCache(166, 8842, 100);
        }

        public static string GetString167()
        {
            return Cache[167] ?? DecodeAndCache(167, 8942, 100);
        }

        /// <summary>
        /// 9042 = 2142 + 69 × 100, covering bytes 9042 to 9141.
        /// </summary>
        public static string GetString168()
        {
            return Cache[168] ?? DecodeAndCache(168, 9042, 100);
        }

        public static string GetString169()
        {
            return Cache[169] ?? DecodeAndCache(169, 9142, 100);
        }

        public static string GetString170()
        {
            return Cache[170] ?? DecodeAndCache(170, 9242, 100);
        }

        public static string GetString171()
        {
            return Cache[171] ?? DecodeAndCache(171, 9342, 100);
        }

        public static string GetString172()
        {
            return Cache[172] ?? DecodeAndCache(172, 9442, 100);
        }

        public static string GetString173()
        {
            return Cache[173] ?? DecodeAndCache(173, 9542, 100);
        }

        public static string GetString174()
        {
            return Cache[174] ?? DecodeAndCache(174, 9642, 100);
        }

        public static string GetString175()
        {
            return Cache[175] ?? DecodeAndCache(175, 9742, 100);
        }

        public static string GetString176()
        {
            return Cache[176] ?? DecodeAndCache(176, 9842, 100);
        }

        public static string GetString177()
        {
            return Cache[177] ?? DecodeAndCache(177, 9942, 100);
        }

        public static string GetString178()
        {
            return Cache[178] ?? DecodeAndCache(178, 10042, 100);
        }

        public static string GetString179()
        {
            return Cache[179] ?? DecodeAndCache(179, 10142, 100);
        }

        public static string GetString180()
        {
            return Cache[180] ?? DecodeAndCache(180, 10242, 100);
        }

        public static string GetString181()
        {
            return Cache[181] ?? DecodeAndCache(181, 10342, 100);
        }

        public static string GetString182()
        {
            return Cache[182] ?? DecodeAndCache(182, 10442, 100);
        }

        public static string GetString183()
        {
            return Cache[183] ?? DecodeAndCache(183, 10542, 100);
        }

        public static string GetString184()
        {
            return Cache[184] ?? DecodeAndCache(184, 10642, 100);
        }

        public static string GetString185()
        {
            return Cache[185] ?? DecodeAndCache(185, 10742, 100);
        }

        public static string GetString186()
        {
            return Cache[186] ?? DecodeAndCache(186, 10842, 100);
        }

        public static string GetString187()
        {
            return Cache[187] ?? DecodeAndCache(187, 10942, 100);
        }

        /// <summary>
        /// Slot 188 is 89 steps into the run: 2142 + 8900 = 11042.
        /// </summary>
        public static string GetString188()
        {
            return Cache[188] ?? DecodeAndCache(188, 11042, 100);
        }

        public static string GetString189()
        {
            return Cache[189] ?? DecodeAndCache(189, 11142, 100);
        }

        public static string GetString190()
        {
            return Cache[190] ?? DecodeAndCache(190, 11242, 100);
        }

        public static string GetString191()
        {
            return Cache[191] ?? DecodeAndCache(191, 11342, 100);
        }

        public static string GetString192()
        {
            return Cache[192] ?? DecodeAndCache(192, 11442, 100);
        }

        public static string GetString193()
        {
            return Cache[193] ?? DecodeAndCache(193, 11542, 100);
        }

        public static string GetString194()
        {
            return Cache[194] ?? DecodeAndCache(194, 11642, 100);
        }

        public static string GetString195()
        {
            return Cache[195] ?? DecodeAndCache(195, 11742, 100);
        }

        public static string GetString196()
        {
            return Cache[196] ?? DecodeAndCache(196, 11842, 100);
        }

        public static string GetString197()
        {
            return Cache[197] ?? DecodeAndCache(197, 11942, 100);
        }

        public static string GetString198()
        {
            return Cache[198] ?? DecodeAndCache(198, 12042, 100);
        }

        public static string GetString199()
        {
            return Cache[199] ?? DecodeAndCache(199, 12142, 100);
        }

        public static string GetString200()
        {
            return Cache[200] ?? DecodeAndCache(200, 12242, 100);
        }

        public static string GetString201()
        {
            return Cache[201] ?? DecodeAndCache(201, 12342, 100);
        }

        public static string GetString202()
        {
            return Cache[202] ?? DecodeAndCache(202, 12442, 100);
        }

        public static string GetString203()
        {
            return Cache[203] ?? DecodeAndCache(203, 12542, 100);
        }

        public static string GetString204()
        {
            return Cache[204] ?? DecodeAndCache(204, 12642, 100);
        }

        public static string GetString205()
        {
            return Cache[205] ?? DecodeAndCache(205, 12742, 100);
        }

        public static string GetString206()
        {
            return Cache[206] ?? DecodeAndCache(206, 12842, 100);
        }

        public static string GetString207()
        {
            return Cache[207] ?? DecodeAndCache(207, 12942, 100);
        }

        /// <summary>
        /// 13042 = 2142 + 109 × 100. The slot index and the offset advance together, one slot per
        /// 100 bytes.
        /// </summary>
        public static string GetString208()
        {
            return Cache[208] ?? DecodeAndCache(208, 13042, 100);
        }

        public static string GetString209()
        {
            return Cache[209] ?? DecodeAndCache(209, 13142, 100);
        }

        public static string GetString210()
        {
            return Cache[210] ?? DecodeAndCache(210, 13242, 100);
        }

        public static string GetString211()
        {
            return Cache[211] ?? DecodeAndCache(211, 13342, 100);
        }

        public static string GetString212()
        {
            return Cache[212] ?? DecodeAndCache(212, 13442, 100);
        }

        public static string GetString213()
        {
            return Cache[213] ?? DecodeAndCache(213, 13542, 100);
        }

        public static string GetString214()
        {
            return Cache[214] ?? DecodeAndCache(214, 13642, 100);
        }

        public static string GetString215()
        {
            return Cache[215] ?? DecodeAndCache(215, 13742, 100);
        }

        public static string GetString216()
        {
            return Cache[216] ?? DecodeAndCache(216, 13842, 100);
        }

        public static string GetString217()
        {
            return Cache[217] ?? DecodeAndCache(217, 13942, 100);
        }

        public static string GetString218()
        {
            return Cache[218] ?? DecodeAndCache(218, 14042, 100);
        }

        public static string GetString219()
        {
            return Cache[219] ?? DecodeAndCache(219, 14142, 100);
        }

        public static string GetString220()
        {
            return Cache[220] ?? DecodeAndCache(220, 14242, 100);
        }

        public static string GetString221()
        {
            return Cache[221] ?? DecodeAndCache(221, 14342, 100);
        }

        public static string GetString222()
        {
            return Cache[222] ?? DecodeAndCache(222, 14442, 100);
        }

        public static string GetString223()
        {
            return Cache[223] ?? DecodeAndCache(223, 14542, 100);
        }

        public static string GetString224()
        {
            return Cache[224] ?? DecodeAndCache(224, 14642, 100);
        }

        public static string GetString225()
        {
            return Cache[225] ?? DecodeAndCache(225, 14742, 100);
        }

        public static string GetString226()
        {
            return Cache[226] ?? DecodeAndCache(226, 14842, 100);
        }

        public static string GetString227()
        {
            return Cache[227] ?? DecodeAndCache(227, 14942, 100);
        }

        /// <summary>
        /// 2142 + 129 × 100 = 15042; this slice ends at 15141.
        /// </summary>
        public static string GetString228()
        {
            return Cache[228] ?? DecodeAndCache(228, 15042, 100);
        }

        public static string GetString229()
        {
            return Cache[229] ?? DecodeAndCache(229, 15142, 100);
        }

        public static string GetString230()
        {
            return Cache[230] ?? DecodeAndCache(230, 15242, 100);
        }

        public static string GetString231()
        {
            return Cache[231] ?? DecodeAndCache(231, 15342, 100);
        }

        public static string GetString232()
        {
            return Cache[232] ?? DecodeAndCache(232, 15442, 100);
        }

        public static string GetString233()
        {
            return Cache[233] ?? DecodeAndCache(233, 15542, 100);
        }

        public static string GetString234()
        {
            return Cache[234] ?? DecodeAndCache(234, 15642, 100);
        }

        public static string GetString235()
        {
            return Cache[235] ?? DecodeAndCache(235, 15742, 100);
        }

        public static string GetString236()
        {
            return Cache[236] ?? DecodeAndCache(236, 15842, 100);
        }

        public static string GetString237()
        {
            return Cache[237] ?? DecodeAndCache(237, 15942, 100);
        }

        public static string GetString238()
        {
            return Cache[238] ?? DecodeAndCache(238, 16042, 100);
        }

        public static string GetString239()
        {
            return Cache[239] ?? DecodeAndCache(239, 16142, 100);
        }

        public static string GetString240()
        {
            return Cache[240] ?? DecodeAndCache(240, 16242, 100);
        }

        public static string GetString241()
        {
            return Cache[241] ?? DecodeAndCache(241, 16342, 100);
        }

        public static string GetString242()
        {
            return Cache[242] ?? DecodeAndCache(242, 16442, 100);
        }

        public static string GetString243()
        {
            return Cache[243] ?? DecodeAndCache(243, 16542, 100);
        }

        public static string GetString244()
        {
            return Cache[244] ?? DecodeAndCache(244, 16642, 100);
        }

        public static string GetString245()
        {
            return Cache[245] ?? DecodeAndCache(245, 16742, 100);
        }

        public static string GetString246()
        {
            return Cache[246] ?? DecodeAndCache(246, 16842, 100);
        }

        public static string GetString247()
        {
            return Cache[247] ?? DecodeAndCache(247, 16942, 100);
        }

        /// <summary>
        /// Offset 17042 follows from 2142 + 149 × 100.
        /// </summary>
        public static string GetString248()
        {
            return Cache[248] ?? DecodeAndCache(248, 17042, 100);
        }

        public static string GetString249()
        {
            return Cache[249] ?? DecodeAndCache(249, 17142, 100);
        }

        public static string GetString250()
        {
            return Cache[250] ?? DecodeAndCache(250, 17242, 100);
        }

        public static string GetString251()
        {
            return Cache[251] ?? DecodeAndCache(251, 17342, 100);
        }

        public static string GetString252()
        {
            return Cache[252] ?? DecodeAndCache(252, 17442, 100);
        }

        public static string GetString253()
        {
            return Cache[253] ?? DecodeAndCache(253, 17542, 100);
        }

        public static string GetString254()
        {
            return Cache[254] ?? DecodeAndCache(254, 17642, 100);
        }

        public static string GetString255()
        {
            return Cache[255] ?? DecodeAndCache(255, 17742, 100);
        }

        public static string GetString256()
        {
            return Cache[256] ?? DecodeAndCache(256, 17842, 100);
        }

        public static string GetString257()
        {
            return Cache[257] ?? DecodeAndCache(257, 17942, 100);
        }

        public static string GetString258()
        {
            return Cache[258] ?? DecodeAndCache(258, 18042, 100);
        }

        public static string GetString259()
        {
            return Cache[259] ?? DecodeAndCache(259, 18142, 100);
        }

        public static string GetString260()
        {
            return Cache[260] ?? DecodeAndCache(260, 18242, 100);
        }

        public static string GetString261()
        {
            return Cache[261] ?? DecodeAndCache(261, 18342, 100);
        }

        public static string GetString262()
        {
            return Cache[262] ?? DecodeAndCache(262, 18442, 100);
        }

        public static string GetString263()
        {
            return Cache[263] ?? DecodeAndCache(263, 18542, 100);
        }

        public static string GetString264()
        {
            return Cache[264] ?? DecodeAndCache(264, 18642, 100);
        }

        public static string GetString265()
        {
            return Cache[265] ?? DecodeAndCache(265, 18742, 100);
        }

        public static string GetString266()
        {
            return Cache[266] ?? DecodeAndCache(266, 18842, 100);
        }

        public static string GetString267()
        {
            return Cache[267] ?? DecodeAndCache(267, 18942, 100);
        }

        /// <summary>
        /// 19042 = 2142 + 169 × 100, covering bytes 19042 to 19141.
        /// </summary>
        public static string GetString268()
        {
            return Cache[268] ?? DecodeAndCache(268, 19042, 100);
        }

        public static string GetString269()
        {
            return Cache[269] ?? DecodeAndCache(269, 19142, 100);
        }

        public static string GetString270()
        {
            return Cache[270] ?? DecodeAndCache(270, 19242, 100);
        }

        public static string GetString271()
        {
            return Cache[271] ?? DecodeAndCache(271, 19342, 100);
        }

        public static string GetString272()
        {
            return Cache[272] ?? DecodeAndCache(272, 19442, 100);
        }

        public static string GetString273()
        {
            return Cache[273] ?? DecodeAndCache(273, 19542, 100);
        }

        public static string GetString274()
        {
            return Cache[274] ?? DecodeAndCache(274, 19642, 100);
        }

        public static string GetString275()
        {
            return Cache[275] ?? DecodeAndCache(275, 19742, 100);
        }

        public static string GetString276()
        {
            return Cache[276] ?? DecodeAndCache(276, 19842, 100);
        }

        public static string GetString277()
        {
            return Cache[277] ?? DecodeAndCache(277, 19942, 100);
        }

        public static string GetString278()
        {
            return Cache[278] ?? DecodeAndCache(278, 20042, 100);
        }

        public static string GetString279()
        {
            return Cache[279] ?? DecodeAndCache(279, 20142, 100);
        }

        public static string GetString280()
        {
            return Cache[280] ?? DecodeAndCache(280, 20242, 100);
        }

        public static string GetString281()
        {
            return Cache[281] ?? DecodeAndCache(281, 20342, 100);
        }

        public static string GetString282()
        {
            return Cache[282] ?? DecodeAndCache(282, 20442, 100);
        }

        public static string GetString283()
        {
            return Cache[283] ?? DecodeAndCache(283, 20542, 100);
        }

        public static string GetString284()
        {
            return Cache[284] ?? DecodeAndCache(284, 20642, 100);
        }

        public static string GetString285()
        {
            return Cache[285] ?? DecodeAndCache(285, 20742, 100);
        }

        public static string GetString286()
        {
            return Cache[286] ?? DecodeAndCache(286, 20842, 100);
        }

        public static string GetString287()
        {
            return Cache[287] ?? DecodeAndCache(287, 20942, 100);
        }

        /// <summary>
        /// 21042 = 2142 + 189 × 100; two slots remain in the fixed run after this one.
        /// </summary>
        public static string GetString288()
        {
            return Cache[288] ?? DecodeAndCache(288, 21042, 100);
        }

        public static string GetString289()
        {
            return Cache[289] ?? DecodeAndCache(289, 21142, 100);
        }

        /// <summary>
        /// Last 100-byte slice, covering bytes 21242 to 21341. Its end, 21342, is where the
        /// variable-length slices resume with GetString291.
        /// </summary>
        public static string GetString290()
        {
            return Cache[290] ?? DecodeAndCache(290, 21242, 100);
        }

        /// <summary>
        /// 56 bytes, from 21342 to 21397. Lengths vary again from here, so the run formula no
        /// longer applies and each offset must be read from its call.
        /// </summary>
        public static string GetString291()
        {
            return Cache[291] ?? DecodeAndCache(291, 21342, 56);
        }

        /// <summary>
        /// 21398 = 21342 + 56; this slot spans 8 bytes, up to 21405.
        /// </summary>
        public static string GetString292()
        {
            return Cache[292] ?? DecodeAndCache(292, 21398, 8);
        }

        public static string GetString293()
        {
            return Cache[293] ?? DecodeAndCache(293, 21406, 13);
        }

        public static string GetString294()
        {
            return Cache[294] ?? DecodeAndCache(294, 21419, 40);
        }

        public static string GetString295()
        {
            return Cache[295] ?? DecodeAndCache(295, 21459, 14);
        }

        public static string GetString296()
        {
            return Cache[296] ?? DecodeAndCache(296, 21473, 7);
        }

        public static string GetString297()
        {
            return Cache[297] ?? DecodeAndCache(297, 21480, 13);
        }

        public static string GetString298()
        {
            return Cache[298] ?? DecodeAndCache(298, 21493, 13);
        }

        public static string GetString299()
        {
            return Cache[299] ?? DecodeAndCache(299, 21506, 9);
        }

        public static string GetString300()
        {
            return Cache[300] ?? DecodeAndCache(300, 21515, 15);
        }

        public static string GetString301()
        {
            return Cache[301] ?? DecodeAndCache(301, 21530, 23);
        }

        public static string GetString302()
        {
            return Cache[302] ?? DecodeAndCache(302, 21553, 6);
        }

        /// <summary>
        /// 41 bytes at 21559 end at 21599; GetString304 starts at 21600.
        /// </summary>
        public static string GetString303()
        {
            return Cache[303] ?? DecodeAndCache(303, 21559, 41);
        }

        public static string GetString304()
        {
            return Cache[304] ?? DecodeAndCache(304, 21600, 6);
        }

        public static string GetString305()
        {
            return Cache[305] ?? DecodeAndCache(305, 21606, 25);
        }

        public static string GetString306()
        {
            return Cache[306] ?? DecodeAndCache(306, 21631, 52);
        }

        public static string GetString307()
        {
            return Cache[307] ?? DecodeAndCache(307, 21683, 13);
        }

        public static string GetString308()
        {
            return Cache[308] ?? DecodeAndCache(308, 21696, 9);
        }

        public static string GetString309()
        {
            return Cache[309] ?? DecodeAndCache(309, 21705, 13);
        }

        public static string GetString310()
        {
            return Cache[310] ?? DecodeAndCache(310, 21718, 5);
        }

        public static string GetString311()
        {
            return Cache[311] ?? DecodeAndCache(311, 21723, 19);
        }

        public static string GetString312()
        {
            return Cache[312] ?? DecodeAndCache(312, 21742, 9);
        }

        public static string GetString313()
        {
            return Cache[313] ?? DecodeAndCache(313, 21751, 16);
        }

        public static string GetString314()
        {
            return Cache[314] ?? DecodeAndCache(314, 21767, 9);
        }

        /// <summary>
        /// 104 bytes, 21776 to 21879; GetString316 starts at 21880.
        /// </summary>
        public static string GetString315()
        {
            return Cache[315] ?? DecodeAndCache(315, 21776, 104);
        }

        public static string GetString316()
        {
            return Cache[316] ?? DecodeAndCache(316, 21880, 20);
        }

        public static string GetString317()
        {
            return Cache[317] ?? DecodeAndCache(317, 21900, 7);
        }

        /// <summary>
        /// 192 bytes, 21907 to 22098, the longest slice after GetString71. The next offset, 22099,
        /// equals 21907 + 192.
        /// </summary>
        public static string GetString318()
        {
            return Cache[318] ?? DecodeAndCache(318, 21907, 192);
        }

        public static string GetString319()
        {
            return Cache[319] ?? DecodeAndCache(319, 22099, 19);
        }

        public static string GetString320()
        {
            return Cache[320] ?? DecodeAndCache(320, 22118, 7);
        }

        /// <summary>
        /// 146 bytes from 22125; 22125 + 146 = 22271, the offset of GetString322.
        /// </summary>
        public static string GetString321()
        {
            return Cache[321] ?? DecodeAndCache(321, 22125, 146);
        }

        public static string GetString322()
        {
            return Cache[322] ?? DecodeAndCache(322, 22271, 20);
        }

        public static string GetString323()
        {
            return Cache[323] ?? DecodeAndCache(323, 22291, 4);
        }

        /// <summary>
        /// 187 bytes, 22295 to 22481; GetString325 begins at 22482.
        /// </summary>
        public static string GetString324()
        {
            return Cache[324] ?? DecodeAndCache(324, 22295, 187);
        }

        public static string GetString325()
        {
            return Cache[325] ?? DecodeAndCache(325, 22482, 16);
        }

        public static string GetString326()
        {
            return Cache[326] ?? DecodeAndCache(326, 22498, 13);
        }

        public static string GetString327()
        {
            return Cache[327] ?? DecodeAndCache(327, 22511, 18);
        }

        public static string GetString328()
        {
            return Cache[328] ?? DecodeAndCache(328, 22529, 6);
        }

        public static string GetString329()
        {
            return Cache[329] ?? DecodeAndCache(329, 22535, 8);
        }

        /// <summary>
        /// 71 bytes, from 22543 through 22613; the following slice starts at 22614.
        /// </summary>
        public static string GetString330()
        {
            return Cache[330] ?? DecodeAndCache(330, 22543, 71);
        }

        public static string GetString331()
        {
            return Cache[331] ?? DecodeAndCache(331, 22614, 52);
        }

        public static string GetString332()
        {
            return Cache[332] ?? DecodeAndCache(332, 22666, 6);
        }

        public static string GetString333()
        {
            return Cache[333] ?? DecodeAndCache(333, 22672, 16);
        }

        public static string GetString334()
        {
            return Cache[334] ?? DecodeAndCache(334, 22688, 14);
        }

        public static string GetString335()
        {
            return Cache[335] ?? DecodeAndCache(335, 22702, 22);
        }

        public static string GetString336()
        {
            return Cache[336] ?? DecodeAndCache(336, 22724, 9);
        }

        public static string GetString337()
        {
            return Cache[337] ?? DecodeAndCache(337, 22733, 28);
        }

        /// <summary>
        /// 3 bytes, 22761 to 22763; GetString339 takes over at 22764.
        /// </summary>
        public static string GetString338()
        {
            return Cache[338] ?? DecodeAndCache(338, 22761, 3);
        }

        public static string GetString339()
        {
            return Cache[339] ?? DecodeAndCache(339, 22764, 55);
        }

        public static string GetString340()
        {
            return Cache[340] ?? DecodeAndCache(340, 22819, 12);
        }

        public static string GetString341()
        {
            return Cache[341] ?? DecodeAndCache(341, 22831, 40);
        }

        public static string GetString342()
        {
            return Cache[342] ?? DecodeAndCache(342, 22871, 26);
        }

        public static string GetString343()
        {
            return Cache[343] ?? DecodeAndCache(343, 22897, 6);
        }

        public static string GetString344()
        {
            return Cache[344] ?? DecodeAndCache(344, 22903, 4);
        }

        /// <summary>
        /// A 2-byte slice at 22907 and 22908; GetString346 starts at 22909. Even slices this short
        /// go through DecodeAndCache and keep their own cache entry.
        /// </summary>
        public static string GetString345()
        {
            return Cache[345] ?? DecodeAndCache(345, 22907, 2);
        }

        public static string GetString346()
        {
            return Cache[346] ?? DecodeAndCache(346, 22909, 3);
        }

        public static string GetString347()
        {
            return Cache[347] ?? DecodeAndCache(347, 22912, 3);
        }

        public static string GetString348()
        {
            return Cache[348] ?? DecodeAndCache(348, 22915, 7);
        }

        public static string GetString349()
        {
            return Cache[349] ?? DecodeAndCache(349, 22922, 6);
        }

        public static string GetString350()
        {
            return Cache[350] ?? DecodeAndCache(350, 22928, 7);
        }

        /// <summary>
        /// This method and GetString352 each read 2 bytes, 22935 to 22936 and 22937 to 22938;
        /// GetString353 starts at 22939.
        /// </summary>
        public static string GetString351()
        {
            return Cache[351] ?? DecodeAndCache(351, 22935, 2);
        }

        public static string GetString352()
        {
            return Cache[352] ?? DecodeAndCache(352, 22937, 2);
        }

        public static string GetString353()
        {
            return Cache[353] ?? DecodeAndCache(353, 22939, 4);
        }

        public static string GetString354()
        {
            return Cache[354] ?? DecodeAndCache(354, 22943, 3);
        }

        public static string GetString355()
        {
            return Cache[355] ?? DecodeAndCache(355, 22946, 16);
        }

        public static string GetString356()
        {
            return Cache[356] ?? DecodeAndCache(356, 22962, 9);
        }

        public static string GetString357()
        {
            return Cache[357] ?? DecodeAndCache(357, 22971, 9);
        }

        public static string GetString358()
        {
            return Cache[358] ?? DecodeAndCache(358, 22980, 37);
        }

        public static string GetString359()
        {
            return Cache[359] ?? DecodeAndCache(359, 23017, 68);
        }

        public static string GetString360()
        {
            return Cache[360] ?? DecodeAndCache(360, 23085, 18);
        }

        /// <summary>
        /// A single byte at 23103. A byte below 0x80 decodes to one character. A lone byte at 0x80
        /// or above is not a complete UTF-8 sequence and comes back as U+FFFD.
        /// </summary>
        public static string GetString361()
        {
            return Cache[361] ?? DecodeAndCache(361, 23103, 1);
        }

        public static string GetString362()
        {
            return Cache[362] ?? DecodeAndCache(362, 23104, 4);
        }

        public static string GetString363()
        {
            return Cache[363] ?? DecodeAndCache(363, 23108, 11);
        }

        public static string GetString364()
        {
            return Cache[364] ?? DecodeAndCache(364, 23119, 47);
        }

        public static string GetString365()
        {
            return Cache[365] ?? DecodeAndCache(365, 23166, 6);
        }

        public static string GetString366()
        {
            return Cache[366] ?? DecodeAndCache(366, 23172, 28);
        }

        public static string GetString367()
        {
            return Cache[367] ?? DecodeAndCache(367, 23200, 29);
        }

        public static string GetString368()
        {
            return Cache[368] ?? DecodeAndCache(368, 23229, 37);
        }

        public static string GetString369()
        {
            return Cache[369] ?? DecodeAndCache(369, 23266, 16);
        }

        /// <summary>
        /// 62 bytes, 23282 to 23343; GetString371 uses the next offset, 23344.
        /// </summary>
        public static string GetString370()
        {
            return Cache[370] ?? DecodeAndCache(370, 23282, 62);
        }

        /// <summary>
        /// 76 bytes, from 23344 to 23419; 23344 + 76 = 23420 is GetString372's offset.
        /// </summary>
        public static string GetString371()
        {
            return Cache[371] ?? DecodeAndCache(371, 23344, 76);
        }

        public static string GetString372()
        {
            return Cache[372] ?? DecodeAndCache(372, 23420, 20);
        }

        public static string GetString373()
        {
            return Cache[373] ?? DecodeAndCache(373, 23440, 58);
        }

        public static string GetString374()
        {
            return Cache[374] ?? DecodeAndCache(374, 23498, 13);
        }

        /// <summary>
        /// Last GetString slot: one byte at 23511. The GetString methods together read bytes 0 to
        /// 23511, so they need EncodedData to hold at least 23512 bytes.
        /// </summary>
        public static string GetString375()
        {
            return Cache[375] ?? DecodeAndCache(375, 23511, 1);
        }

		#region Methods

		/// <summary>
		/// The CachedString methods use the same lazy pattern with their own slots and byte ranges:
		/// slots 750 to 789 and bytes 29503 to 30643, packed end to end. This first one reads 11
		/// bytes, 29503 to 29513, and CachedString751 starts at 29514.
		/// </summary>
		public static string CachedString750()
		{return Cache[750] ?? DecodeAndCache(750, 29503, 11);}
		public static string CachedString751()
		{return Cache[751] ?? DecodeAndCache(751, 29514, 9);}
		/// <summary>
		/// 35 bytes at 29523; 29523 + 35 = 29558 is where CachedString753 begins.
		/// </summary>
		public static string CachedString752()
		{return Cache[752] ?? DecodeAndCache(752, 29523, 35);}
		public static string CachedString753()
		{return Cache[753] ?? DecodeAndCache(753, 29558, 40);}
		public static string CachedString754()
		{return Cache[754] ?? DecodeAndCache(754, 29598, 43);}
		/// <summary>
		/// 52 bytes from 29641; 29641 + 52 = 29693, the offset of CachedString756.
		/// </summary>
		public static string CachedString755()
		{return Cache[755] ?? DecodeAndCache(755, 29641, 52);}
		public static string CachedString756()
		{return Cache[756] ?? DecodeAndCache(756, 29693, 6);}
		public static string CachedString757()
		{return Cache[757] ?? DecodeAndCache(757, 29699, 62);}
		/// <summary>
		/// 2 bytes, at 29761 and 29762; CachedString759 continues at 29763.
		/// </summary>
		public static string CachedString758()
		{return Cache[758] ?? DecodeAndCache(758, 29761, 2);}
		public static string CachedString759()
		{return Cache[759] ?? DecodeAndCache(759, 29763, 6);}
		/// <summary>
		/// One byte at 29769; the next slice begins at 29770.
		/// </summary>
		public static string CachedString760()
		{return Cache[760] ?? DecodeAndCache(760, 29769, 1);}
		public static string CachedString761()
		{return Cache[761] ?? DecodeAndCache(761, 29770, 31);}
		/// <summary>
		/// 84 bytes, 29801 to 29884; CachedString763 starts at 29885.
		/// </summary>
		public static string CachedString762()
		{return Cache[762] ?? DecodeAndCache(762, 29801, 84);}
		public static string CachedString763()
		{return Cache[763] ?? DecodeAndCache(763, 29885, 30);}
		public static string CachedString764()
		{return Cache[764] ?? DecodeAndCache(764, 29915, 62);}
		public static string CachedString765()
		{return Cache[765] ?? DecodeAndCache(765, 29977, 37);}
		/// <summary>
		/// 47 bytes from 30014 to 30060; CachedString767 takes the next offset, 30061.
		/// </summary>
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
		/// <summary>
		/// 10 bytes at 30150; 30150 + 10 = 30160 is CachedString772's start.
		/// </summary>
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
		/// At 110 bytes, 30258 to 30367, this is the longest slice among the CachedString methods;
		/// CachedString777 follows at 30368.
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
		/// <summary>
		/// 12 bytes, 30451 to 30462; CachedString783 starts at 30463.
		/// </summary>
		public static string CachedString782()
		{return Cache[782] ?? DecodeAndCache(782, 30451, 12);}
		public static string CachedString783()
		{return Cache[783] ?? DecodeAndCache(783, 30463, 7);}
		public static string CachedString784()
		{return Cache[784] ?? DecodeAndCache(784, 30470, 9);}
		public static string CachedString785()
		{return Cache[785] ?? DecodeAndCache(785, 30479, 9);}
		/// <summary>
		/// 87 bytes, 30488 to 30574; CachedString787 starts at 30575.
		/// </summary>
		public static string CachedString786()
		{return Cache[786] ?? DecodeAndCache(786, 30488, 87);}
		public static string CachedString787()
		{return Cache[787] ?? DecodeAndCache(787, 30575, 3);}
		public static string CachedString788()
		{return Cache[788] ?? DecodeAndCache(788, 30578, 8);}
		/// <summary>
		/// Highest slot and last slice: 58 bytes, from 30586 to 30643. It needs Cache.Length of at
		/// least 790 and EncodedData.Length of at least 30644; otherwise its first call throws
		/// instead of caching.
		/// </summary>
		public static string CachedString789()
		{return Cache[789] ?? DecodeAndCache(789, 30586, 58);}

		#endregion Methods
    }

}
