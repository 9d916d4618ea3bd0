/*
 * Fills ContentLoader's static settings and lookup tables once, inside its static constructor. The
 * values are a line length, a product name, a line-break value, a base64 alphabet held as bytes,
 * two salts decoded from base64 text, and two tables of string pairs with 48 and 370 rows. Apart
 * from the plain integer, every value starts as a call to ResourceStrings.LookupString with an
 * encoded literal and an integer key, so the readable text exists only at run time. The scalar
 * fields are set first. Each table is then built in a local array and assigned to its static field
 * in one step.
 */
using System.Text;

namespace CalsaFen
{
	internal partial class ContentLoader
	{
		/// <summary>
		/// Static constructor, so it takes no parameters and no access modifier. The runtime runs
		/// it once, before the first static member access or first instance of ContentLoader, and
		/// makes other threads wait until it finishes. Any exception thrown here, for example from
		/// a lookup or a decode, surfaces as TypeInitializationException. After that the type stays
		/// unusable for the rest of the application domain, and every later access throws again. A
		/// bad literal or key in any row therefore disables the whole class, not just that entry.
		/// </summary>
		static ContentLoader()
		{
			// The only value here that needs no lookup, so it cannot fail. It is set before
			// anything that can throw, though a later failure still makes the type unusable as a
			// whole.
			LineLength = 76;
			// Each LookupString call passes an encoded literal plus an integer key, and the result
			// depends on that pair. Treat the literal and key as one unit when editing. Copying a
			// literal without its own key is a different call.
			ProductName = ResourceStrings.LookupString("тѨ藧迼ᩋ刈ᩙ嬔楬ᩇ%&㤢囪䣭ᙆ卍㬿ഊḊ器爘匾?㨋始ㄆ」㜊醊⧪ת㈸˪渙ᄠ傤밦᱘刈\t%㤢囪䣭ᙆ卍攬喀夦ൢᙱ嘜㠈網妜촰Ὠ≪᥈咄䌰ⵐ㫟伸ᝩਂ흘獨ꑌ㲘劈ᙞꅌ봄訋긬挀\r䌰ⵐ㫟⥬딀ヸ纲癐ↀᩐǆ\t㩥㙠倸Ὲ敤䌰\bㅐ儐", 61504);
			// Obtained through the same lookup as the other strings, so the value is fixed only
			// when the constructor runs. Change it only by changing the call's arguments.
			LineBreak = ResourceStrings.LookupString("", 63478);
			// The looked-up text is turned into bytes with UTF-8. Characters in the ASCII range
			// become one byte each, and any others become two to four bytes, so the array length
			// can exceed the text length. The assignment comes before the two DecodeBase64Text
			// calls below. Moving it after them changes what static state exists while they run.
			Base64Alphabet = Encoding.UTF8.GetBytes(ResourceStrings.LookupString("&", 57470));
			// Two steps: LookupString first yields base64 text, and DecodeBase64Text then converts
			// that text into the stored salt. A failure in either step ends the static constructor
			// with TypeInitializationException. Nothing after this line runs then, including the
			// table builds.
			LicenseSalt = DecodeBase64Text(ResourceStrings.LookupString("Ṭ⢎㹨ᙆ\u0e42媠倘Ὲ唲⯴ᝩਂԈ汖㴜䕎㌦៶䴐ᩩٖ劈ᙞ㱠①悒佞ỐԶ㉒䱘倸Ὲ唲⯴ᝩਂ졀㤤⎖⻺묓ঢא婆ଽ䤐换ⷠ⻚厈㼶ᩐł@䕎㌦㱨䶄ᱰԈ呞ὼꡟ㡚Ӗ䎰䥎ậ妌⒘Ṉぐ㦢䣛靀", 61988));
			// Built the same way as LicenseSalt, with a lookup followed by a base64 decode, but
			// from its own literal and key. The two salts are independent values, and either can
			// change without touching the other.
			DefaultSalt = DecodeBase64Text(ResourceStrings.LookupString("ṲЀՖݰᵲᨒଢד劈ᙞ냰㑀쑀Ừנ咄㨫匪⮱कๆ$ٲ厈Փꉤ嬆ᩉٲ⌞Ὢᡉㅬ妀前ỨѰק㨺䝢⡐嵖㠺᭒㋠挀䎐ア和㡦ਢᡉѬ圀⳧ㄚ汆唌ᬀただ㯪ᙚ汌㤪晞Ԭ嶎ᑊ$ֺॴᝉ차ᑐѬ⪀", 63132));
			// A rectangular array of 48 rows by 2 columns. The C# compiler requires the
			// initializer to supply exactly 48 inner blocks of exactly 2 values. Adding or
			// removing a row therefore means changing the 48 as well, or the code will not
			// compile. Readers index it as [row, 0] and [row, 1], and GetLength(0) returns 48.
			// Some rows repeat an identical pair of calls, and some share the same first-column
			// call but differ in the second. The table is not a one-to-one map, and copying column
			// 0 into a Dictionary with Add would throw ArgumentException on those repeats. All 96
			// lookups run eagerly here, on first use of the class.
			string[,] codeNames = new string[48, 2]
			{
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌꕺ \ua944檾밨ꩾૢ捘椑∺牅櫠㾏힨헦", 57732),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鬀枒䱼", 59638)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸⩍", 57540),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮铯딠妀ⵐ", 60038)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ⍗侴ꢂ댮", 62198),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖聦ᒑ䱼", 59593)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ㷭볈싶\uaa93", 61831),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鬀ԣ⤼képtam", 61899)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ굫䭺霘", 59648),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鬆邤㷼", 62419)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌꕺ", 58235),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮铯딠", 57654)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌⵚ靔΂ꫂ邶竛㎦牪ⵐ釸", 62702),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂獀衖劤쿬\uf223簩ₔ瞼瀨닦⩋", 63055)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸", 57588),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂バ삤⪋", 62426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌⵚ靔΂ꫂ邶竛㎦牪ⵐ釸", 63395),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂獀衖劤뱬ཐ턐▰䞧屝", 62933)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ㷭볈싶\uaa93", 61072),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂獀衖富烔㕨___", 63202)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ굫䭺霘", 59613),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖劤덴䴹≐⾄퀆ꢔᴐ぀嵖", 59500)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ굫䭺霘", 57574),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖劤분ꅂ/桌첬ƞꁄ㍌㝔", 62677)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌꕺ \ua944檾밨디몲塊菵", 62587),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖劤Ⓡء爴町呾¢燰瀔ᵐ頤뼻옐Ṥ", 61301)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\uec6c혢栜環툌궹ﱨ禘", 63310),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖彄崢ᙸ凾醤ꑠӌ꥖冼⋦㏈", 63071)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\uec6c혢栜環툌궹ﱨ禘", 63310),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖彄崢ᙸ钺停쁰⻖ㇲ", 59202)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\uec6c혢栜環툌궹ﱨ禘멄삆Ꙥ栐埊㊚䏘㉖", 63715),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖彄崢ᙸ钺停⑂ቖ캂а舘셦ꠌ⸎௜", 60938)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸", 57588),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂バ삤⪋", 62426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸玐哶ꔮꗼ뙸\uf3ea谐", 62081),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂졮钤⥨駂獀衖ٸ∍⥢⾂㦘挌", 61281)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\uec6c혢栜環툌궹ﱨ禘", 63661),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖彄崢ᙸ钺停ጰ", 60038)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꥌ굫䭺霘", 62780),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖劤덴䴹≐⩆츸琠", 58103)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸돀툖\udefaᶗ☌⻄囬劆豎뼚", 57788),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鰀틘蓺ᩂ挌", 58918)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸옰颀합ﱰἦ둮⿄Ὂ", 60598),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖刞", 61911)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ﻆ沔Ꮖἔ沔", 58923),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖刞杀᥄℀", 63053)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\u1ff0௵ᠢὀ㴷\uf98c宠", 62891),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鉄窮ᱱ㠠䒐鍲ԏ", 59832)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸옰颀합ﱰἸ㈴\ue8fc䵫䌐⯒", 60822),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鉄窮ᱱⱟ⼚웲括", 63189)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ᶗ☌⻄囬厰훰抜", 61592),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鉄窮ᱱⱟử㱤冴\uda0e", 61560)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸\uf602垌䫸呪聬\ue396㟨∅Ḽ", 58552),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鉄窮ᱱゝ䂢⠫劂桐ꑠ劢對⁤Ⱘ⒖̖", 62959)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚嶠㱚៼삸匂頸ꁰ䳲䮈㲦䦘䳲暠풼㨌", 60697),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠ćꝷ뻺駂獀衖鉄窮ᱱㅚ⧊ᷰ℀໒", 60141)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂檾밨졩弬쓒籹㡛斞⎜", 62529),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ봆ᶈꎎ구泐땜", 60863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂檾밨졩弬쓒筹紊Ḽ丼墺駺", 61975),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״ᩂꏌ鈲䄔", 60863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂環툌궹", 59408),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״졀ᩂ䞴", 58606)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ夠뾌䙸", 63649),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״幰\ud9f0쌆拄", 61194)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ儠\udddc爪䌸", 58241),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞Ꝑ쒊", 60026)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ嫠颀Ὂ", 62502),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞䈑⛷藐뜒겦", 60040)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪﳠ圊㐵圊", 62847),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞⪔怘", 59675)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ᱀廖゜愁囖冈誺", 58824),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞┭ᩝ㺞哊鸠䡦", 59896)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪᱰᔲ纈䦖㨰詈䳦△䥜\ue41e銬", 60116),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞取ᩝ㺞哊결鹀ὼᱬᙖ圊ㄱᙨ৖", 62783)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ䵞ᔨ봇塊觤獌", 60361),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞Ṧ⑲", 58550)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪᱰᔲ纈䦖㨰詈䳦△䥜\ue41e銬", 61667),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞璷䉀٪ริꔴ", 62950)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ簺磌ᩪ嗊圊", 61358),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴⧈", 57818)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ秀꺬䙶凰こ셰薒蛿", 58635),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴", 58034)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ⍱뽃蒵廖邈끂ᑴႶ䦤", 60190),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴᱔ᕊ䒧", 58425)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ篑軒ℵ蕊ᧅ軒锓Ἒ", 60189),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴歼ᒖ䅫", 59109)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ秀꺬䙶凰㌰挀殬Ṯ", 61854),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴杰ᨎ㕎䠺\uf31b", 59062)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪᩊ㛈䲊昌훒殖", 58855),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴缼ዂᅅᅠ\u2b21", 57994)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪﱠ訢﹎᭦虒", 58100),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״纀\ufaeb㹴耴曰€☎䭒", 57585)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂簺磌ᩪ㐰鎠␆ੴ䆂싮撺븂", 61072),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״렠塞┭ᩝ㺞哊鸠䡦", 63202)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚靔΂箦涑碬\ue412䱰ῒ止", 59284),
					ResourceStrings.LookupString("匼头㡲蕩࿃Ⱒ诖딠磀츪ᭌ꧰״䐠ᩂ慯\uf899", 62494)
				}
			};
			// The local array is complete at this point, so the field is published only after all
			// 48 rows exist. Arrays are reference types, so the field and the local name the same
			// object, and no copy is made. Anything that later writes to an element through
			// CodeNames changes the one shared table that every caller sees.
			CodeNames = codeNames;
			// A rectangular array of 370 rows by 2 columns, built like the code table above. The
			// compiler checks that the initializer has exactly 370 rows of 2 entries, so the
			// declared size must change with any edit to the row count. Many rows reuse the same
			// encoded literal in one column with different keys. Several also repeat a whole pair
			// of calls, so later rows do not necessarily add new entries. Two rows pass empty text
			// to the lookup and differ only in their keys. Building the table costs 740 lookup
			// calls, all paid once inside the static constructor.
			string[,] mimeTypes = new string[370, 2]
			{
				{
					ResourceStrings.LookupString("㜲箘᭓˚櫠㾏힨وز捘", 60142),
					ResourceStrings.LookupString("匼头㡲挛翐ồ盀Ừæ䒎렘ꭨ吀勞匼", 61806)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓䎰䥎ꕀ", 60716),
					ResourceStrings.LookupString("匼头㡲挛翐Ự偤Ῡ", 63240)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓䎰䥎ꕀ", 60337),
					ResourceStrings.LookupString("匼头㡲挛翐Ự偤楂졮铯딠ﾜ", 63240)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘", 58021),
					ResourceStrings.LookupString("匼头㡲挛翐Ỳ", 57915)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘뾰ᱲ扦", 63151),
					ResourceStrings.LookupString("匼头㡲挛翐Ỳ杌졮铯딠ﾜ", 57915)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘Ἄ绦≜樆捘", 62625),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓푄钤剤坽Ᵽ", 60722),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ匮獀矌杌", 61411)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓푄钤剤딠一Þ檾밨ग़", 63679),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘\ue998ࡠᱲ扦", 58050),
					ResourceStrings.LookupString("匼头㡲挛翐Ử", 57749)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘Ἄ绦≜樆捘", 58575),
					ResourceStrings.LookupString("匼头㡲挛翐Ử犆㎠", 57749)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘\ue998ࡠ끠ヸ۞ྜὺ", 60353),
					ResourceStrings.LookupString("匼头㡲挛翐Ử犆Ὼ", 57749)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘Ἄ绦≜擽", 60627),
					ResourceStrings.LookupString("匼头㡲挛翐Ử䜠ィಀ゚ᦰ洈ꌺưᩔ妀", 57352)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘\ue998ࡠㅲÈ斒관㫠柮愀", 63081),
					ResourceStrings.LookupString("匼头㡲挛翐Ử双粚ỸȰ汜摖杌", 59666)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘\ue998ࡠㅲÈ斒관㼺㽦", 61238),
					ResourceStrings.LookupString("匼头㡲挛翐Ử双粚ỸȰ汜摖杌", 59666)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚茘Ἄ绦≜偘Ⓢ", 60172),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ秘", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὒ洢㵂ⵚ", 59129),
					ResourceStrings.LookupString("匼头㡲挛翐عᮂ홏楬慥ጰ", 58326)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠獀衖鬆邤㷼", 62160),
					ResourceStrings.LookupString("匼头㡲挛翐؞Ῡ", 59429)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠獀衖鬀枒仼", 60129),
					ResourceStrings.LookupString("匼头㡲挛翐؞द铮䴰㧼", 58307)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠獀衖鬀枒仼", 60990),
					ResourceStrings.LookupString("匼头㡲挛翐؞藐鬀枒仼", 58307)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠獀Ⱉ椰刀琈ᐋ키", 59390),
					ResourceStrings.LookupString("匼头㡲挛翐؞㴤착灴", 58918)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠獀Ⱉ綼蹀〨", 58582),
					ResourceStrings.LookupString("匼头㡲挛翐؞綼", 57955)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚吀\ue512㯢൦㼤", 61364),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ朔", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐蹀櫠㾏힨", 59984),
					ResourceStrings.LookupString("匼头㡲挛翐凌夂믆ē", 62298)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ᵈ㱊㸠㡚Ӗ", 61576),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ砪ࡠ濬ᴢ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺쉂枒䱼", 62170),
					ResourceStrings.LookupString("匼头㡲挛翐啀", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸릴透آ", 60681),
					ResourceStrings.LookupString("匼头㡲挛翐凌夂믆ē", 62298)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ᱰ曾筪㈚", 63645),
					ResourceStrings.LookupString("匼头㡲挛翐凌夂믆ē", 62298)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓U燬椮형 \ue774\ue94eᝩػ", 59226),
					ResourceStrings.LookupString("匼头㡲挛翐凌매둾箘ᭂ捘", 59152)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὲ侲㽶⩋", 63210),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔铷", 60756)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倸웨映", 60253),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄㼴", 58402)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倀ule㿃ṍ", 61449),
					ResourceStrings.LookupString("匼头㡲挛翐凌檬ἆᩬ㫢䆨徚擊", 57831)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺", 62244),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔䂲欐Ἓ", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관喀髴곈欒", 61109),
					ResourceStrings.LookupString("匼头㡲挛翐凌擜冐㼴", 58092)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倀ule㿃㜈햺㸜", 58247),
					ResourceStrings.LookupString("匼头㡲挛翐凌檬ἆᩬ㫢䆨徚擊", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺쉂枒䱼", 63361),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ፂ璌目闶䶬", 58600)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺회整惼駺", 63712),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ፂ勞牪", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倀ule㿃瘀꒒櫠㾏힨ඬ", 60020),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔݀獀衜恸", 59733)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倀ule㿃ṍ첀㰒καഔ䥦", 58423),
					ResourceStrings.LookupString("匼头㡲挛翐凌檬ἆᩬ㫢䆨徚擊", 58252)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺", 61635),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ტ鱠櫠㾏힨", 63351)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ᴀ奊âᴀ\ua7c0吂", 59504),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 60578)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓倀ule㿃ṍ첀࿫绦≜", 59147),
					ResourceStrings.LookupString("匼头㡲挛翐凌檬ἆᩬ㫢䆨徚擊", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관蒆獀衤렘회", 60172),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄㠰", 63067)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸ྰ", 60428),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ᴒ蒰", 61508)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐哀≨櫠㾏힨ཬ", 60019),
					ResourceStrings.LookupString("匼头㡲挛翐凌擜冐Ἒ㩨娸僠", 62520)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐哀ῡ", 62200),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄軜旜△㬢ʈ", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐哀ῡ", 61138),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄軜旜△㬢ʈ", 59743)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ì⽀㴜蒰", 59764),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 59355)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺募鞌\u2b48", 58364),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ፂ勞牪ᴚ", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ᴀ奊âᴀ\ua7c0吂", 59661),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 61313)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ˤ", 59251),
					ResourceStrings.LookupString("匼头㡲挛翐凌曔ፂ列䴦", 58370)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관嗤鍦餙毭", 62422),
					ResourceStrings.LookupString("匼头㡲挛翐凌擜冐颀", 57820)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관嗤鍦餙毭予後ॲ兼", 62489),
					ResourceStrings.LookupString("匼头㡲挛翐凌擜冐颀嶲醤仴㜲筀", 62024)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ｨ撞瓜撞", 58170),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 57679)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⑈捘Ἄ", 58337),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관\u2fed丠巚", 60108),
					ResourceStrings.LookupString("匼头㡲挛翐凌鬀枒仼", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관佢㳲鱠", 60014),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄軜旜", 59621)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸櫀㴞Ṕ", 59187),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관嗤鍦餙毭堛堸", 61090),
					ResourceStrings.LookupString("匼头㡲挛翐凌撪⠄徘⒘ႰĀ", 57820)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸ྰ", 59048),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 58600)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관必嵰⹘", 62789),
					ResourceStrings.LookupString("匼头㡲挛翐凌楬慥ጰḲ屲ᡂ", 59621)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỤᵈिͿ", 57638),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ䐀箘ᭂ桌饩", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὒ洢㵂ⵚ", 62316),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ　͞Ἓ", 61407)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ữᵈ㿃ᵲİ", 57927),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ䐀箘ᭂ桌饩", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관炈Ỡƛٿṍ泂", 60928),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ誸ѐ࿌Ἦ檾밨졩弬쓒", 61716)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓「䦀唼\uf3c8铄槔箦涑", 63684),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ拤핍딠ỿừ劤볔攤̜", 61554)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓께\ue130櫠㾏힨硠", 63467),
					ResourceStrings.LookupString("匼头㡲挛翐în\\ఠ딀Ἂ\ue414铒䎰䥎ದ", 62651)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관亘\uf7dc佭", 60696),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ拤捘Ḽ折", 62246)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관亘\uf7dc佭伸剤坽怗獀矌࿙", 60940),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ拤捘Ḽ折", 61554)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺", 62987),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ进", 62691)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ỳ罈㷴㼺牬埊⣌", 57703),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ进땠頨⧄̚軜", 62163)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㨰⭚椂ⵚ", 62915),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ抔偤⥢♂졩弬쓒", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỮᵈिͿ噊베⇬匄擢", 63624),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ抔람捘Ḽ折", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관\ue3f0̺欀", 62955),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ进谢慜휄죆䨍鱀ƥ攠", 62874)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὠ띺", 60758),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ明就犚", 62297)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관ᴀ奊âᴀ\ua7c0吂", 58320),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ供磀츪ᭌ薴뚔趂", 59837)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관噊밨몲摔", 62073),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ抔捘Ḽ折", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관噊밨몲搔", 57664),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ抔捘Ḽ折", 59621)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓延椾Ꙥ۞윐婁", 58837),
					ResourceStrings.LookupString("匼头㡲挛翐ồ絀᱐뢂హ䀢ጠ", 57742)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓᱐鶲", 60676),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 58454),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59433)
				},
				{
					ResourceStrings.LookupString("", 60697),
					ResourceStrings.LookupString("", 58326)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 59469),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59634)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘", 59791),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61996)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘", 60729),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ拚࡙", 62065),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 60396),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 62481)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 60009),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 62764)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀档۞༲ḯ", 63115),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 61217),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59176)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 61139),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 61066),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59261)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᛘ⒚ls", 60766),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61917)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᕘ氚燫", 59167),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 63577)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘҾ热㼵㸒̑ḯ", 58507),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ栚t", 60050),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 57363)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ砚᫞䵫⩣泪ἷ", 60431),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61833)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ㍚画锢੐", 62598),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61395)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ⥚݀걀Ȓợ", 62190),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸警卞Ứ汤", 61155),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ斚谊Ứ汤", 60134),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61541)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘᥚݏ脎襓⸨з", 58607),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58892)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관⩀檾밨졩弬쓒喀", 58815),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60697)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ뛚쭜圈̸", 60244),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59449)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᗘ⎚ڕp", 58778),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58194)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ檾밨졩弬쓒伐", 60571),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58194)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ櫠㾏힨拐㨍䭇⿎", 57817),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60208)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ檾밨졩弬쓒伐", 61736),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58194)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ棖耩Ἦ蹀櫠㾏힨", 62924),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60846)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐つ㢸\uf20a", 58004),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58277)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ⑖螘濨檾밨졩弬", 60544),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61514)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ졒櫖㜤际", 62223),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 63652)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸櫀㴞Ṕ", 60280),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐경Ầ橔㉤Ἄ䝖朠捘Ḽ折", 57610),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐嘦ẜ訸㨊丠巚", 58306),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 60863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓᵲ\u20729ffԠ철偤", 63327),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓᵲ爚\uf4cc孤", 58909),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 62638)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓᵲሀ䶐᭶⩊", 63209),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ᱐탔紊丼墺", 62743),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 57634)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ᱐洜𝄩丼墺", 62596),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 57634)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐㾀嵸颀Ὂ", 59973),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58918)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐⏐媔剼坽", 59953),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ᱐醠뉢翖矰藘", 57627),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59668)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ᱐締೨翖矰藘", 57510),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59668)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ᱐韠䦰翖矰藘", 58165),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59668)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᕘᯮᡨ쫺᳎ḯ楯℄", 63555),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 59332)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘ⚚检Ἦ蹀櫠㾏힨", 61066),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 62338)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘ⚚检Ἦ蹀櫠㾏힨", 63103),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 62041)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓᱲ아És", 62056),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 58182)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓﱲ귨\u0e4bs", 63327),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸𝄀晚㸭圊", 61172),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸劤⏒", 61664)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸𝄀晚㸭圊", 58195),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸劤⏒", 61664)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸晀\u0aee⸼", 58020),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸ҩ剴", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸晀\u0ae5͈", 62675),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸匮获枬㌰", 60224)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸晀\u0ae5͈", 58604),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸匮获枬㌰", 60224)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸晀\u0ae5͈", 58341),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸\ue448倀级牨᙭", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸晀\u0ae5͈", 57852),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸\ue448倀级牨᙭", 61113)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관吀෦⡸ᒠ䴜偤", 57816),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸derp", 57884)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ杚輕翈\u2b4b", 59882),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸ạ᡺컸䤼", 58727)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ杚輕翈\u2b4b", 61571),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸ạ᡺컸䤼", 57526)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘ͚櫠㾏힨汬⪪", 61355),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸ầ筷Ὡ۰΍䐵", 59107)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘ͚櫠㾏힨汬⪪", 61349),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸ầ筷Ὡ۰΍䐵", 58236)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᑘ杚輕翈\u2b4b", 57721),
					ResourceStrings.LookupString("匼头㡲挛翐Ỻ伸\ue448倀级牨᙭", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관儐ᙘӚ涼Ủ序哊", 62351),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ᳀ṯ洿缶㌰", 60377)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관噊밨몲摔", 60692),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐ﭰþͲ⭌젂亍Ḽϥֲ̯ख", 62411),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ᱀ᤏἦ勞牪̯خ㩨䖛", 61663)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐Ϩ˳Ұ倰", 62956),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 57742)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓È斒관倸偀Ṓ᱐Ϩ˳Ұ倰", 59014),
					ResourceStrings.LookupString("匼头㡲挛翐Ừӎᡈᵲ", 57742)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓B͌橔㉤Ἄ䝖朠", 61502),
					ResourceStrings.LookupString("匼头㡲挛翐吀فἆ翄瀦㋰㋰", 60008)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓B͌橔㉤Ἄ䝖朠", 58614),
					ResourceStrings.LookupString("匼头㡲挛翐吀فἆ翄瀦㋰㋰", 60008)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ嫼ਔ敐ᑘ杚輕翈", 58934),
					ResourceStrings.LookupString("匼头㡲挛翐Ừਂ閄噫렘죔嵰Ἠ肐\uf669", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ứ汬⪪不\ue79d", 59324),
					ResourceStrings.LookupString("匼头㡲挛翐Ứᅈ䕂䃎⤈", 58809)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓D̺盬҂ᑘ䚚╦汦־", 58889),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ᰸伸劤⏒", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ϨθΒᵰ椾Ꙥ꧀", 61891),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ萀薒薒骪", 63357)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ϨθΒὲ⒎Ἄἆ", 63664),
					ResourceStrings.LookupString("匼头㡲挛翐턲箘νύфᑺ", 63491)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ề汬⪪", 57657),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ㬂᳂太棈", 58956)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ề汬⪪④岔ᴀ奊â", 59597),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ề汬⪪④岔ᴀ奊â", 59159),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 60140)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ḒḨᱲ扦", 57693),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 57526)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓유棜\ue590搪ᭊ䆀ᵲ刂؞Ὢ", 63014),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 57526)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷", 63193),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ḤḨ畦犀ᭂ棎", 59683),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷", 58111),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 62921),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷벜酂偢᪬涌", 58029),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 60293)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 60575),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈瘊怸剸", 61772)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 62435),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈设怂焆̃", 60795)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷", 63055),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 61561),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 61071),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 60224)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 57607),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈ᡆ諱届", 62303)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓伸剤坽", 59391),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠀秀柮愀", 63069)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 57614),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈ᡆ諱届", 62298)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 61587),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 57742)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷캀單獀ﱌ\uf526", 59842),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ䠂渄欦窈", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ἤ帎\ue74e檾밨졩弬쓒", 62625),
					ResourceStrings.LookupString("匼头㡲挛翐ỼἂṨ⤸伸剤坽", 62302)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὰ斒\ua562῾^\ud962梈\u243a", 58416),
					ResourceStrings.LookupString("匼头㡲挛翐ỼἂṨ⤸伸剤坽", 63581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⾀潭锠䖖ḂṨ", 63422),
					ResourceStrings.LookupString("匼头㡲挛翐[\\朔휐锃⥈", 57912)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ괩倾絚\uec26Ἲ輦䲲҄⃌", 61434),
					ResourceStrings.LookupString("匼头㡲挛翐ỿὰ伸剤坽̇멮涰늒", 59358)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ끩剤坽钉耥ቦ঎", 61035),
					ResourceStrings.LookupString("匼头㡲挛翐ỿὰ伸剤坽̇멮涰늒", 63023)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ끩剤坽钉耥ቦ঎", 61866),
					ResourceStrings.LookupString("匼头㡲挛翐ỿὰ伸剤坽̇멮涰늒", 63023)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓╀汬⪪앖㱞\ue8aa奖?⍓", 60536),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀Ӛܶ翢翄䤐የ㳠⾢", 60343),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀Ӛܶ翢翄䤐የ㳠⾢¬", 63139),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘bꙖꢊ⳴ꡚ㩎⭚⌒\uf276", 62213),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘bꙖꢊ⳴ꡚ㩎⭚⌒\uf276", 60617),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘bꙖꢊ⳴ꡚ㩎⭚⌒\uf276", 58247),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 57581)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘bꙖꢊ⳴ꡚ㩎⭚⌒\uf276", 62324),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 59322)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓maꞶꢊ⳴ꡚ㩎⭚⌒\uf276", 62064),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㸀Ἂ໌譬\uef08堠\u2e70੄\uf026", 62101)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓mҀ", 60632),
					ResourceStrings.LookupString("匼头㡲挛翐Ề㰀橬ᛮ\u0e5dợị́ݾ֚ྠ\uf362", 61756)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ", 59576),
					ResourceStrings.LookupString("匼头㡲挛翐ợٖ瀛⨂伸剤坽", 57674)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ끩剤坽钉耥ቦ঎", 59630),
					ResourceStrings.LookupString("匼头㡲挛翐ợٖ瀛匜丠巚", 63400)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ끩剤坽Ἦ艌丠巚", 58532),
					ResourceStrings.LookupString("匼头㡲挛翐ợٖ瀛匜丠巚", 62009)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ끩剤坽钉耥ቦ঎", 59630),
					ResourceStrings.LookupString("匼头㡲挛翐ợٖ瀛匜丠巚", 62009)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ끩剤坽钉耥ቦ঎", 59327),
					ResourceStrings.LookupString("匼头㡲挛翐ợٖ瀛匜丠巚", 61315)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὤ띺쉂枒䱼", 57642),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ伸劤", 58810)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ṕ☀¬櫠㾏힨", 58056),
					ResourceStrings.LookupString("匼头㡲挛翐kk呀讐᱔槬ἆᩬ㫢", 62120)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỐԶ㉒蓾曔ὀ뿎", 59844),
					ResourceStrings.LookupString("匼头㡲挛翐ỂἂԶ㉒", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘Ἂ济㱂ᕒ", 58432),
					ResourceStrings.LookupString("匼头㡲挛翐ỂἂԶ㉒", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘Ἂ渎", 62352),
					ResourceStrings.LookupString("匼头㡲挛翐Ữ樀獀ʀ", 60338)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓萀Ὸ䓺ᙸ覨", 58278),
					ResourceStrings.LookupString("匼头㡲挛翐ỂἂԶ㉒", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỐԶἆ煬趌䓂", 63283),
					ResourceStrings.LookupString("匼头㡲挛翐ỂἂԶ㉒", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỐԶἆ煬趌䓂", 63155),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ柮愀", 57674)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓艤ܦᡈỈὸὺ", 62672),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ铒≀", 59863)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓艤ܦᡈỈὸὼ", 61324),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ铒≀", 58071)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘ἊṨ⤰", 58211),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57434)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘ἊṨ⤰", 62517),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57434)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘ἊṨ⤰", 62165),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57434)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘ἊṨ⤰", 59033),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57434)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸⻘ἊṨ⤰", 59609),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57434)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸荘獀", 61520),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57867)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸荘獀", 59013),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 60403)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ὸ䓺ᙸ覨焸荘獀", 61348),
					ResourceStrings.LookupString("匼头㡲挛翐Ừἴ", 57867)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓B͌橔㉤Ἄ䝖朠", 63091),
					ResourceStrings.LookupString("匼头㡲挛翐[殠Ὰ⬠⍓", 62025)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓B͌橔㉤Ἄ䝖朠", 61776),
					ResourceStrings.LookupString("匼头㡲挛翐[殠Ὰ⬠⍓", 58170)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓誸ᡐ汬⪪獀吀ᡐ", 62769),
					ResourceStrings.LookupString("匼头㡲挛翐E谐谐휄㐈̔漊누䩈", 60736)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ḻᩴ쑄捘Ḽ折", 59882),
					ResourceStrings.LookupString("匼头㡲挛翐E谐谐휄㐈̔漊누䩈", 62963)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓F줒䙤愀勄愀勀", 63682),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ皠\uebb0佉", 58876)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓誸ᡐ汬⪪獀吀ᡐ", 62427),
					ResourceStrings.LookupString("匼头㡲挛翐Ừ皠\uebb0佉", 62025)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ν汬⪪", 57437),
					ResourceStrings.LookupString("匼头㡲挛翐愀颀⑀㇘", 58116)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓誸ᡐ汬⪪獀吀ᡐ", 63558),
					ResourceStrings.LookupString("匼头㡲挛翐愀颀⑀㇘", 63714)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓複逐苐纜木→", 62726),
					ResourceStrings.LookupString("匼头㡲挛翐H䶐׈稀㒈䠦⺰ʶ", 62025)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㔰ݴ", 61129),
					ResourceStrings.LookupString("匼头㡲挛翐н㴈䷐㒈䠦⺰ʶ", 62561)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㔰ݴ", 61220),
					ResourceStrings.LookupString("匼头㡲挛翐н㴈䷐㒈䠦⺰ʶ", 62827)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓\u0e378ఠὸὺ", 63455),
					ResourceStrings.LookupString("匼头㡲挛翐н㴈䷐㒈䠦⺰ʶ", 60092)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ateyകἆᵲȂs", 58902),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓\u0e37瀐≨ᵲ扦", 62533),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58441),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 58326)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓晠ᱲ扦", 63234),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓焠ᱲ扦", 61207),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓̬ᵰe惼s", 57638),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓竔是欀", 59050),
					ResourceStrings.LookupString("匼头㡲挛翐ừ匮獀矌杌", 59864)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ锩㷵惼s", 58286),
					ResourceStrings.LookupString("匼头㡲挛翐턲箘νύфᑺ\uf352", 63491)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℣ូ마唌찎斢둀", 62785),
					ResourceStrings.LookupString("匼头㡲挛翐fᶬḶ≠ᅈ\u202e໚뢊", 59061)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷zώs", 62238),
					ResourceStrings.LookupString("匼头㡲挛翐֛迼뼚帘", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷]ᡈᵲ扦", 59083),
					ResourceStrings.LookupString("匼头㡲挛翐֛迼뼚帘", 57671)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀墐砮E愀", 62305),
					ResourceStrings.LookupString("匼头㡲挛翐֛迼뼚帘", 57671)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓激朩ਔ㍈ς\u037a砑\u242c", 57452),
					ResourceStrings.LookupString("匼头㡲挛翐ὔ\u1acd˘䃄堶廰帪˓", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓竔楈靂й䟄̖կ", 57858),
					ResourceStrings.LookupString("匼头㡲挛翐ὔ\u1acd˘䃄堶廰帪˓", 59762)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὒ洢㵂⁚[\u07c0̚ظ釲櫠㾏힨", 60134),
					ResourceStrings.LookupString("匼头㡲挛翐ὔ\u1acd˘䃄堶廰帪˓", 60643)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓竔楈靂е姠૒ﲀ嶔", 61385),
					ResourceStrings.LookupString("匼头㡲挛翐ὔ\u1acd˘䃄堶廰帪˓", 62937)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓F˔⩎Ὠᡘ̖\u05cfݺ", 59527),
					ResourceStrings.LookupString("匼头㡲挛翐ὔ\u1acd˘䃄堶廰帪˓", 63740)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀͘bꙖꢊ檾밨졩弬쓒", 61745),
					ResourceStrings.LookupString("匼头㡲挛", 60008)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỨѴℬЌЌᙰʨјѾ", 62350),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ", 59062)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỨѴℬЌЌᙰʨјѾ", 60625),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ", 57734)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 59049),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 61536)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 61318),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 61636)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ề汬⪪唤ᚠ㿢", 60342),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 60466)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 62986),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 63471)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 63277),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 63272),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 59588)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 61257),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 61161)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 57934),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 63384)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 62118),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 59620)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 61818),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 63386)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 57765),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 61021)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓悡偐伡჊ر㐅犀ᑈ", 62046),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬהּ跚ӐዤḺ髨榑헊镁", 58802)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩", 60037),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦ", 60156)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩ᙰʨјѾ", 62450),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 59708)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ὺ䵆焸⻘Ἂ", 60350),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩\U000fb01eαƐȁʎൻ׆҄ǹÞ", 58444),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 59708)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩àШĜʩʰс બ׆҄媠倘", 58833),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 59708)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Πϰĸٍʎ𑠤޵Ĩßˬⴚ⏾", 62599),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗﭔÛࡴ䃎⤈ྠ\uf362", 60756)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩ᙰʨјѾ", 62319),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗλßܡҊϴҊӠ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩ώгҴئɺ㜜良̞׆҄媠倘", 62168),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 63400)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓碘媠倘", 59473),
					ResourceStrings.LookupString("匼头㡲挛ᑺ̸瘺悬ࡦᝬה\u05fc\u05fc\u05fcʗ", 62979)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ρѿόЇЪʏ׆҄媠倘", 58593),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክ犀薰䧓䲢", 59358)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓εЍܥɦю׆҄媠倘", 61485),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክ犀薰䧓䲢", 57946)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓èШĜʩʰс તޭ׆҄媠倘", 62483),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክ犀薰䧓䲢ּÞ", 60947)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓øіѬɯڂˁ֨љҳ", 63062),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክ犀薰䧓䲢", 57724)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ừ㳡慔梆揖摈歠漒怆权摆狀漒椠攠攠䤼", 58324),
					ResourceStrings.LookupString("匼头㡲挛ὤ䧓䲢ⴏ⤊㋄̀դ商⭤缬伉쩞֙", 60232)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㔮婌彄栔񌈌현抔婄猔檔瀄彤#", 57889),
					ResourceStrings.LookupString("匼头㡲挛ὤ䧓䲢ⴏ⤊㋄̀դ商⭤缬伉쩞֙", 63128)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀὸ䓺ᙸ覨焸⻘Ἂ洀⭚⌦⩜\u2e72脄ּ̞", 57567),
					ResourceStrings.LookupString("匼头㡲挛ὤ䧓䲢ⴏ⤊㋄̀դ商⭤缬伉쩞֙", 62347)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ἰ츬頨箔頨늰\ue2f0", 59885),
					ResourceStrings.LookupString("匼头㡲挛跚ὤ涜䨻", 58965)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㨐㎠鲚ꤖ倰츜頨", 59468),
					ResourceStrings.LookupString("匼头㡲挛跚ὤ涜䨻", 58965)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 57875),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐ䃶", 59418)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓＀洢艳", 60203),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐ䃶", 59062)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓＀洢艳", 60456),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክΞ䴦", 60746)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓＀洢艳", 60078),
					ResourceStrings.LookupString("匼头㡲挛跚ỌӐክΞ䴦", 58625)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓＀剤坽怄⻄囬劆豎뼚", 58823),
					ResourceStrings.LookupString("匼头㡲挛≀帚ὠ졻剱 \ua970", 61635)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 58102),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ檾밨졩弬쓒", 59979)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ㴷\ue1f8ôḯ_ἂ", 62371),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ檾밨졩弬쓒", 59979)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ỨѴℬЌЌᙰʨјѾ", 61787),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u0e4a", 58016)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩\u05cc\U000f20ca", 61011),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ싾櫦懚", 62832)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ăҁ᱐൙薒", 59032),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ각飨⍑", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩؀Дԁ᱐\ue12a側瀦᱐", 58697),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ각飨⍑", 62135)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩碀Дԁ᱐\ue12a側瀦᱐", 57977),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ각飨⍑", 62135)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩̀ҁ᱐倀㱠汉讦", 59018),
					ResourceStrings.LookupString("匼头㡲挛ᑺ᱐\u200d洱둜陮ἄ各饨ⵑ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀ө㼧\ue22f汬⪪倀琠璺̶ḯ蒚", 63078),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ\uf325휵죕", 59062)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩侀Ȅۀл\u0e3cᡈᵲܴ", 59782),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ\uf325휵죕", 58446)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩輀ȄۀⵚԴ㎠瀢倀ࡠ圀Ἦૼ", 60641),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ\uf325휵죕", 61113)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩踀Ȅۀえᶌ᱐웟돦\ue86bᕒ", 61066),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ\uf325휵죕", 62312)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓℀惉댜\uecc9䗯䋝Ἦ꣜݁䩟ᶪἂἂ푚뷈䲢", 59491),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪τᠢ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩ༀȄۀꀊѬԤᙰʨјѾ딠⺩̶Ⴒ㼬ឈ迦ẚᑒᗒь쎠ז", 60770),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪Ἦ꧖҄", 61113)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ρrбсЪíư賀邔轋Ӹ䧓䲢ⴏ", 62226),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪Ἦ꧖҄", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 61104),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ\uf325񌈌񌈌䵆焸⻘Ἂ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 57808),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鍮ředᔴ处они缲\uf0e8", 63221)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 63107),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鍮ředᔴ处они缲\uf0e8", 62067)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 60244),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ波褮䟔̪ға", 59308)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 62760),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ波褮䟔̪ға", 59577)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 62258),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鍮ředᔴ处они缲\uf0e8", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 60203),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 62865)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 58192),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鍮ředᔴ处они缲\uf0e8", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 60189),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 59095),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 60279),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 59560),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60621)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 57640),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 62278),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 60993),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ整蚠扊늪鼠ὼ쌾", 60426)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὸ洩㱩Ởకᛘ", 61493),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 58332)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὰ斒Ȝ档᱐괜", 57794),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 58540)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⮰愀棐ᩐ脔", 63378),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖꿂盂늒덤ጔ", 59101)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓筰档͔", 63558),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖穤䙊醌娶", 63422)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓H͔欀", 61508),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ穤䙊醌娶", 63422)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ヰνÞπόؾ檾밨졩弬쓒", 62877),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖穤䙊醌挦", 61796)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⮰愀棐ᩐ脔ﭰ\ue513", 63151),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖穤䙊醌娶", 63422)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓崰敂棰诖\udaa0ᵲ綠", 60741),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꑠꑠꑠ䙊趆\uf2fd댜膮硰ꑠꑠ扦", 59514)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓崰敂棰诖\udaa0ᵲ綠", 62892),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꑠꑠꑠ䙊趆𝄀晚ꑠꑠ祦", 62422)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓밐夃椐Ὶὸ杌", 59691),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꑠꑠꑠ䙊趆谀䔊브ꑠꑠ谦", 58111)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓࿀徢᱐阚餤᱐𐞜꬀Ἶ䵆焸⻘Ἂ饲", 60868),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖检欺", 60014)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62862),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 63620)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 61516),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 59895)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62229),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 63336)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 61762),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 58889)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58131),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 60096)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62613),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 60473)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓밐洱楬࿃Ἶ䵆頨逤ᵲ纼", 63691),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖棘堺⼢", 57454)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓\udf10欜慥ऒḂѐਔкख⅄)", 60058),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 62233)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62657),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 60871)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓Ữ㡙Ὼỽ", 60608),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ榠⍖穤䙊醌娶", 63422)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 57550),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ格櫠㾏힨", 62944)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 59898),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ检Ἄຌḯῠ੝⠯", 59176)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58093),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ检Ἄຌḯῠ੝⠯", 59176)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓钀䷃⎌櫠㾏힨츀ڃ", 61069),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓鮰ڃ櫠㾏힨", 58413),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꑠꑠꑠ䙊趆\uf2fd댜膮硰ꑠꑠ扦", 58784)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓柠ὂ𝖑", 63190),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 58255)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓㠠衮섂ᵲ趂倀席缲᱐", 59946),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ杌㤲쐮ኂ\ua6d2׽᱔쐢䡌", 61599)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓䎰䥎ꕀਔ敐Ὶὼ杌", 63611),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦", 59176)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓刈ᙸḢ齂砖䄐飸匜헬螎ἆὸ荘", 59854),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦̴j", 60515)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓瘀꒒櫠㾏힨匰스는", 59607),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦蒮牪", 61873)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓瘀꒒櫠㾏힨匰스는", 61615),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦蒮牪", 60558)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓薀ܰ蜪鑘透⹰ᱰ检Ἄຌḯෆ⬲툴줎㎲戠੨进", 61642),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦", 60053)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ἔ偰倀涜䨻", 57386),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ格⭰捪ῬƐṚ", 59957)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⽚ὔ户陠藼⻤", 61081),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ格⭰捪ῬƐṚ", 62013)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ㄢឦ⽚ὔ户陠藼", 62635),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ格⭰捪ῬƐṚ", 62013)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58756),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58666),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 63202)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60630),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 63198),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58002),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 63508),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 62563)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 61245),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 60661)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60812),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 60308)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62871),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓씀ὀ梩慥⍂s", 57790),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 58825)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓⫰䷂", 60789),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ∲힢㳠㷦⸰芘ὴ", 57489)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60851),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 57607)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62685),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓醰ό퍰ͺ㇖⤲ὶᙸ荘", 60275),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 59176)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60227),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰᅀ煬迊ᡈ帢䡈嗤", 60103)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 63701),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ섀ῠ歨歨缲썲㽢抔", 61427)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 59323),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 62186),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 59018),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58358),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 63464)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 58161),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰꘀꘀꘀ᱐׿ᙰꘀꘀꘀꘀጰꘀꘀ栦", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60566),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ", 61132)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 60211),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ盬慥∂Ὰᙸ荘", 58275)
				},
				{
					ResourceStrings.LookupString("㜲箘᭓ὀ梩慥⍂s", 61005),
					ResourceStrings.LookupString("匼头㡲挛ԀἆкК䴪ᴰ槂Ὲň", 63079)
				},
				{
					ResourceStrings.LookupString("", 60805),
					ResourceStrings.LookupString("", 63490)
				}
			};
			// The last statement of the constructor. MimeTypes becomes non-null only after every
			// one of the 370 rows has been evaluated. It holds the same array object as the local,
			// so changes made through the field are seen by every reader. If any lookup in the
			// table throws, this assignment never runs, and the type initializer fails as a whole.
			MimeTypes = mimeTypes;
		}
	}
}
