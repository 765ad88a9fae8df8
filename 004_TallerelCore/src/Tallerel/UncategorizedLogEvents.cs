/*
 * Defines log event types that all share the prefix "UNC". Each static property builds a fresh
 * instance whose code is its own number as a string, passed unchanged to the LogEventType base.
 * The codes are sparse, so a number between two properties has no member. A property's name suffix
 * matches its string only because both were typed that way.
 */
namespace Tallerel
{
    /// <summary>
    /// Log events that have no category of their own yet: "UNC-N" for <c>Uncategorized_N</c>.
    /// The numbers are those the program's parts log with; numbers never used are left out.
    /// </summary>
    public class UncategorizedLogEvents : LogEventType
    {
        /// <summary>
        /// Every instance of this class has the same prefix; instances differ only in the code
        /// string given to the constructor.
        /// </summary>
        public override string Prefix => "UNC";

        /// <summary>
        /// Being protected, this constructor is reachable from outside only through the properties
        /// below or a subclass. The code is not checked here, so any string, even an empty one,
        /// would be passed on to the base.
        /// </summary>
        protected UncategorizedLogEvents(string code) : base(code) { }

        /// <summary>
        /// Each property is expression-bodied, so every read allocates a new object. Reading
        /// Uncategorized_0 twice gives two instances; whether they count as equal depends on
        /// LogEventType, not on anything in this class.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_0 => new UncategorizedLogEvents("0");

        public static UncategorizedLogEvents Uncategorized_1 => new UncategorizedLogEvents("1");

        public static UncategorizedLogEvents Uncategorized_2 => new UncategorizedLogEvents("2");

        public static UncategorizedLogEvents Uncategorized_3 => new UncategorizedLogEvents("3");

        public static UncategorizedLogEvents Uncategorized_4 => new UncategorizedLogEvents("4");

        public static UncategorizedLogEvents Uncategorized_5 => new UncategorizedLogEvents("5");

        public static UncategorizedLogEvents Uncategorized_6 => new UncategorizedLogEvents("6");

        /// <summary>
        /// Codes 0 through 6 run without a gap, then the next code is 76, so a name such as
        /// Uncategorized_7 does not exist and would not compile.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_76 => new UncategorizedLogEvents("76");

        public static UncategorizedLogEvents Uncategorized_78 => new UncategorizedLogEvents("78");

        /// <summary>
        /// After 78 the codes skip to 98; 77 and 79 through 97 have no member.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_98 => new UncategorizedLogEvents("98");

        public static UncategorizedLogEvents Uncategorized_99 => new UncategorizedLogEvents("99");

        public static UncategorizedLogEvents Uncategorized_100 => new UncategorizedLogEvents("100");

        public static UncategorizedLogEvents Uncategorized_101 => new UncategorizedLogEvents("101");

        public static UncategorizedLogEvents Uncategorized_102 => new UncategorizedLogEvents("102");

        public static UncategorizedLogEvents Uncategorized_103 => new UncategorizedLogEvents("103");

        public static UncategorizedLogEvents Uncategorized_104 => new UncategorizedLogEvents("104");

        /// <summary>
        /// The run 98 to 104 ends here and the codes jump to 113, then to 122 and 156 below.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_113 => new UncategorizedLogEvents("113");

        public static UncategorizedLogEvents Uncategorized_114 => new UncategorizedLogEvents("114");

        public static UncategorizedLogEvents Uncategorized_122 => new UncategorizedLogEvents("122");

        /// <summary>
        /// Uncategorized_156 passes "156". The string, not the property name, is what reaches the
        /// base, so a typo in either would go unnoticed by the compiler.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_156 => new UncategorizedLogEvents("156");

        public static UncategorizedLogEvents Uncategorized_157 => new UncategorizedLogEvents("157");

        public static UncategorizedLogEvents Uncategorized_158 => new UncategorizedLogEvents("158");

        public static UncategorizedLogEvents Uncategorized_159 => new UncategorizedLogEvents("159");

        public static UncategorizedLogEvents Uncategorized_160 => new UncategorizedLogEvents("160");

        public static UncategorizedLogEvents Uncategorized_161 => new UncategorizedLogEvents("161");

        public static UncategorizedLogEvents Uncategorized_162 => new UncategorizedLogEvents("162");

        public static UncategorizedLogEvents Uncategorized_163 => new UncategorizedLogEvents("163");

        public static UncategorizedLogEvents Uncategorized_164 => new UncategorizedLogEvents("164");

        public static UncategorizedLogEvents Uncategorized_165 => new UncategorizedLogEvents("165");

        public static UncategorizedLogEvents Uncategorized_166 => new UncategorizedLogEvents("166");

        public static UncategorizedLogEvents Uncategorized_167 => new UncategorizedLogEvents("167");

        public static UncategorizedLogEvents Uncategorized_168 => new UncategorizedLogEvents("168");

        public static UncategorizedLogEvents Uncategorized_169 => new UncategorizedLogEvents("169");

        public static UncategorizedLogEvents Uncategorized_170 => new UncategorizedLogEvents("170");

        public static UncategorizedLogEvents Uncategorized_171 => new UncategorizedLogEvents("171");

        public static UncategorizedLogEvents Uncategorized_172 => new UncategorizedLogEvents("172");

        public static UncategorizedLogEvents Uncategorized_173 => new UncategorizedLogEvents("173");

        public static UncategorizedLogEvents Uncategorized_174 => new UncategorizedLogEvents("174");

        public static UncategorizedLogEvents Uncategorized_175 => new UncategorizedLogEvents("175");

        public static UncategorizedLogEvents Uncategorized_176 => new UncategorizedLogEvents("176");

        public static UncategorizedLogEvents Uncategorized_177 => new UncategorizedLogEvents("177");

        public static UncategorizedLogEvents Uncategorized_178 => new UncategorizedLogEvents("178");

        public static UncategorizedLogEvents Uncategorized_179 => new UncategorizedLogEvents("179");

        public static UncategorizedLogEvents Uncategorized_180 => new UncategorizedLogEvents("180");

        public static UncategorizedLogEvents Uncategorized_181 => new UncategorizedLogEvents("181");

        public static UncategorizedLogEvents Uncategorized_182 => new UncategorizedLogEvents("182");

        public static UncategorizedLogEvents Uncategorized_183 => new UncategorizedLogEvents("183");

        public static UncategorizedLogEvents Uncategorized_184 => new UncategorizedLogEvents("184");

        public static UncategorizedLogEvents Uncategorized_185 => new UncategorizedLogEvents("185");

        public static UncategorizedLogEvents Uncategorized_186 => new UncategorizedLogEvents("186");

        /// <summary>
        /// 187 and 188 have no member, so the run from 156 to 186 breaks here.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_189 => new UncategorizedLogEvents("189");

        public static UncategorizedLogEvents Uncategorized_190 => new UncategorizedLogEvents("190");

        public static UncategorizedLogEvents Uncategorized_194 => new UncategorizedLogEvents("194");

        public static UncategorizedLogEvents Uncategorized_195 => new UncategorizedLogEvents("195");

        public static UncategorizedLogEvents Uncategorized_196 => new UncategorizedLogEvents("196");

        public static UncategorizedLogEvents Uncategorized_197 => new UncategorizedLogEvents("197");

        public static UncategorizedLogEvents Uncategorized_198 => new UncategorizedLogEvents("198");

        public static UncategorizedLogEvents Uncategorized_199 => new UncategorizedLogEvents("199");

        public static UncategorizedLogEvents Uncategorized_200 => new UncategorizedLogEvents("200");

        public static UncategorizedLogEvents Uncategorized_201 => new UncategorizedLogEvents("201");

        public static UncategorizedLogEvents Uncategorized_202 => new UncategorizedLogEvents("202");

        public static UncategorizedLogEvents Uncategorized_203 => new UncategorizedLogEvents("203");

        public static UncategorizedLogEvents Uncategorized_204 => new UncategorizedLogEvents("204");

        /// <summary>
        /// Codes jump from 204 to 271. When adding a code, its property name and its string must be
        /// typed to agree, since nothing checks them against each other.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_271 => new UncategorizedLogEvents("271");

        public static UncategorizedLogEvents Uncategorized_273 => new UncategorizedLogEvents("273");

        public static UncategorizedLogEvents Uncategorized_274 => new UncategorizedLogEvents("274");

        public static UncategorizedLogEvents Uncategorized_275 => new UncategorizedLogEvents("275");

        public static UncategorizedLogEvents Uncategorized_279 => new UncategorizedLogEvents("279");

        public static UncategorizedLogEvents Uncategorized_280 => new UncategorizedLogEvents("280");

        public static UncategorizedLogEvents Uncategorized_282 => new UncategorizedLogEvents("282");

        public static UncategorizedLogEvents Uncategorized_283 => new UncategorizedLogEvents("283");

        public static UncategorizedLogEvents Uncategorized_284 => new UncategorizedLogEvents("284");

        public static UncategorizedLogEvents Uncategorized_285 => new UncategorizedLogEvents("285");

        public static UncategorizedLogEvents Uncategorized_286 => new UncategorizedLogEvents("286");

        public static UncategorizedLogEvents Uncategorized_287 => new UncategorizedLogEvents("287");

        public static UncategorizedLogEvents Uncategorized_288 => new UncategorizedLogEvents("288");

        public static UncategorizedLogEvents Uncategorized_289 => new UncategorizedLogEvents("289");

        public static UncategorizedLogEvents Uncategorized_290 => new UncategorizedLogEvents("290");

        public static UncategorizedLogEvents Uncategorized_291 => new UncategorizedLogEvents("291");

        /// <summary>
        /// 292 and 293 are skipped; the run resumes at 294.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_294 => new UncategorizedLogEvents("294");

        public static UncategorizedLogEvents Uncategorized_295 => new UncategorizedLogEvents("295");

        public static UncategorizedLogEvents Uncategorized_296 => new UncategorizedLogEvents("296");

        public static UncategorizedLogEvents Uncategorized_297 => new UncategorizedLogEvents("297");

        public static UncategorizedLogEvents Uncategorized_298 => new UncategorizedLogEvents("298");

        public static UncategorizedLogEvents Uncategorized_299 => new UncategorizedLogEvents("299");

        public static UncategorizedLogEvents Uncategorized_300 => new UncategorizedLogEvents("300");

        public static UncategorizedLogEvents Uncategorized_301 => new UncategorizedLogEvents("301");

        public static UncategorizedLogEvents Uncategorized_302 => new UncategorizedLogEvents("302");

        public static UncategorizedLogEvents Uncategorized_303 => new UncategorizedLogEvents("303");

        public static UncategorizedLogEvents Uncategorized_304 => new UncategorizedLogEvents("304");

        public static UncategorizedLogEvents Uncategorized_305 => new UncategorizedLogEvents("305");

        /// <summary>
        /// 306 has no member, nor do 313, 317 to 322, 324 and 325 further down.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_307 => new UncategorizedLogEvents("307");

        public static UncategorizedLogEvents Uncategorized_308 => new UncategorizedLogEvents("308");

        public static UncategorizedLogEvents Uncategorized_309 => new UncategorizedLogEvents("309");

        public static UncategorizedLogEvents Uncategorized_310 => new UncategorizedLogEvents("310");

        public static UncategorizedLogEvents Uncategorized_311 => new UncategorizedLogEvents("311");

        public static UncategorizedLogEvents Uncategorized_312 => new UncategorizedLogEvents("312");

        public static UncategorizedLogEvents Uncategorized_314 => new UncategorizedLogEvents("314");

        public static UncategorizedLogEvents Uncategorized_315 => new UncategorizedLogEvents("315");

        public static UncategorizedLogEvents Uncategorized_316 => new UncategorizedLogEvents("316");

        /// <summary>
        /// Like every property here, this one is static and get-only and creates its instance on
        /// each access instead of keeping it in a field.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_323 => new UncategorizedLogEvents("323");

        public static UncategorizedLogEvents Uncategorized_326 => new UncategorizedLogEvents("326");

        public static UncategorizedLogEvents Uncategorized_327 => new UncategorizedLogEvents("327");

        public static UncategorizedLogEvents Uncategorized_328 => new UncategorizedLogEvents("328");

        public static UncategorizedLogEvents Uncategorized_329 => new UncategorizedLogEvents("329");

        public static UncategorizedLogEvents Uncategorized_330 => new UncategorizedLogEvents("330");

        public static UncategorizedLogEvents Uncategorized_331 => new UncategorizedLogEvents("331");

        public static UncategorizedLogEvents Uncategorized_334 => new UncategorizedLogEvents("334");

        public static UncategorizedLogEvents Uncategorized_335 => new UncategorizedLogEvents("335");

        public static UncategorizedLogEvents Uncategorized_336 => new UncategorizedLogEvents("336");

        public static UncategorizedLogEvents Uncategorized_337 => new UncategorizedLogEvents("337");

        public static UncategorizedLogEvents Uncategorized_338 => new UncategorizedLogEvents("338");

        public static UncategorizedLogEvents Uncategorized_339 => new UncategorizedLogEvents("339");

        public static UncategorizedLogEvents Uncategorized_340 => new UncategorizedLogEvents("340");

        public static UncategorizedLogEvents Uncategorized_341 => new UncategorizedLogEvents("341");

        public static UncategorizedLogEvents Uncategorized_342 => new UncategorizedLogEvents("342");

        public static UncategorizedLogEvents Uncategorized_343 => new UncategorizedLogEvents("343");

        /// <summary>
        /// 344 to 347 and 349 are absent, as are 352 and 366 below.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_348 => new UncategorizedLogEvents("348");

        public static UncategorizedLogEvents Uncategorized_350 => new UncategorizedLogEvents("350");

        public static UncategorizedLogEvents Uncategorized_351 => new UncategorizedLogEvents("351");

        public static UncategorizedLogEvents Uncategorized_353 => new UncategorizedLogEvents("353");

        public static UncategorizedLogEvents Uncategorized_354 => new UncategorizedLogEvents("354");

        public static UncategorizedLogEvents Uncategorized_355 => new UncategorizedLogEvents("355");

        public static UncategorizedLogEvents Uncategorized_356 => new UncategorizedLogEvents("356");

        public static UncategorizedLogEvents Uncategorized_357 => new UncategorizedLogEvents("357");

        public static UncategorizedLogEvents Uncategorized_358 => new UncategorizedLogEvents("358");

        public static UncategorizedLogEvents Uncategorized_359 => new UncategorizedLogEvents("359");

        public static UncategorizedLogEvents Uncategorized_360 => new UncategorizedLogEvents("360");

        public static UncategorizedLogEvents Uncategorized_361 => new UncategorizedLogEvents("361");

        public static UncategorizedLogEvents Uncategorized_362 => new UncategorizedLogEvents("362");

        public static UncategorizedLogEvents Uncategorized_363 => new UncategorizedLogEvents("363");

        public static UncategorizedLogEvents Uncategorized_364 => new UncategorizedLogEvents("364");

        public static UncategorizedLogEvents Uncategorized_365 => new UncategorizedLogEvents("365");

        public static UncategorizedLogEvents Uncategorized_367 => new UncategorizedLogEvents("367");

        public static UncategorizedLogEvents Uncategorized_368 => new UncategorizedLogEvents("368");

        public static UncategorizedLogEvents Uncategorized_369 => new UncategorizedLogEvents("369");

        public static UncategorizedLogEvents Uncategorized_370 => new UncategorizedLogEvents("370");

        public static UncategorizedLogEvents Uncategorized_371 => new UncategorizedLogEvents("371");

        /// <summary>
        /// After 371 only a few scattered codes follow: 377, 379, 383 to 386 and 388.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_377 => new UncategorizedLogEvents("377");

        public static UncategorizedLogEvents Uncategorized_379 => new UncategorizedLogEvents("379");

        public static UncategorizedLogEvents Uncategorized_383 => new UncategorizedLogEvents("383");

        public static UncategorizedLogEvents Uncategorized_384 => new UncategorizedLogEvents("384");

        public static UncategorizedLogEvents Uncategorized_385 => new UncategorizedLogEvents("385");

        public static UncategorizedLogEvents Uncategorized_386 => new UncategorizedLogEvents("386");

        /// <summary>
        /// This is the highest code defined. A code above 388 needs a new property written in the
        /// same form, since this class has no method that turns a number into an instance.
        /// </summary>
        public static UncategorizedLogEvents Uncategorized_388 => new UncategorizedLogEvents("388");
    }
}
