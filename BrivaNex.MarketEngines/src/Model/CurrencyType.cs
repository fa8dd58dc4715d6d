/*
 * Keeps a fixed catalogue of currency descriptors keyed by code, and builds filtered, ordered
 * views of it. The constructor is private, so instances are made only in the static dictionary
 * initializer. The named static properties at the end look an entry up by key on every call. The
 * three list properties build their result from the dictionary on first read and keep it from then
 * on. Entries are shared mutable objects, so a setter call on one is seen by every holder of that
 * instance, including the cached lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// Describes one currency with a code, a display symbol, a real-or-virtual flag, a sort
    /// priority and two boolean flags that the table sets for some real entries.
    /// </summary>
    public class CurrencyType
    {
        /// <summary>
        /// Backing field for CanBeLocalCurrence. It starts false, so any entry that doesn't set it
        /// in the table (CNH and every virtual entry) reads false.
        /// </summary>
        bool canBeLocalCurrence = false;
        /// <summary>
        /// The table sets this true for USD, CNY, EUR, GBP, CAD, RUR, AUD, RUB, JPY and HKD. CNH is
        /// the only real entry left false, even though it shares a symbol with CNY.
        /// </summary>
        public bool CanBeLocalCurrence
        {
            get { return canBeLocalCurrence; }
            // The setter has no check, and none of the cached lists filter on this flag. Changing
            // it on a shared instance changes it for every holder and leaves all three lists as
            // they are.
            set { canBeLocalCurrence = value; }
        }

        /// <summary>
        /// Backing field for CanBeReferCurrence. It is false unless the table sets it, which is the
        /// case for every entry other than the three named on the property.
        /// </summary>
        bool canBeReferCurrence = false;
        /// <summary>
        /// Only USD, CNY and EUR set this true. That is a strict subset of the entries with
        /// CanBeLocalCurrence, since those three have both flags.
        /// </summary>
        public bool CanBeReferCurrence
        {
            get { return canBeReferCurrence; }
            // Like the other flag's setter, this stores the value directly, with no validation and
            // no effect on any cached list.
            set { canBeReferCurrence = value; }
        }


        /// <summary>
        /// For every table entry, Code equals the dictionary key it is stored under, and ToString
        /// returns it. Setting it later does not rename the key, so a lookup by the old key still
        /// finds the entry. Most codes are three characters; the ones that aren't, such as AC or
        /// POINTS, are what Not3LitterCurrencyList collects.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Symbols repeat: USD, CAD, AUD and HKD all use $, CNY and CNH share ￥, and RUR and RUB
        /// share р. A symbol therefore can't be mapped back to one currency, so look entries up by
        /// Code. Most virtual entries just reuse their code as the symbol.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// This flag alone decides whether an entry goes into RealCurrencyListOrdered or
        /// VirtualCurrencyListOrdered. Each entry lands in exactly one of the two, based on the
        /// value it had when that list was first built.
        /// </summary>
        public bool IsVirtual { get; set; }

        /// <summary>
        /// Ascending sort key for the two ordered lists. Real entries run from 10 to 110 in steps
        /// of 10, and virtual ones start at 10010, so within the two lists the groups stay apart. A
        /// new entry should take a value inside its group's range. Enumerable.OrderBy is stable, so
        /// entries with equal values keep dictionary enumeration order.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Returns the bare code, so string formatting, concatenation and debugger views show text
        /// like USD. For an instance whose Code was never set, it returns null.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }

        /// <summary>
        /// Being private, this blocks creating instances outside the class. Outside code can only
        /// pass around, re-key or edit the instances built in the initializer below.
        /// </summary>
        private CurrencyType()
        {
        }

        /// <summary>
        /// Cache behind RealCurrencyListOrdered; it stays null until the first read fills it.
        /// </summary>
        private static IList<CurrencyType> realCurrencyListOrdered;
        /// <summary>
        /// Gives the non-virtual entries in ascending Priority order, taken from CurrencyTypeList
        /// as it was at the first read.
        /// </summary>
        public static IList<CurrencyType> RealCurrencyListOrdered
        {
            get
            {
                // Because of this null check the query runs once. Later additions to
                // CurrencyTypeList, a replaced dictionary, or a changed IsVirtual or Priority on
                // an entry are not reflected in what later reads return.
                if (realCurrencyListOrdered == null)
                {
                    // Drops the virtual entries and sorts the rest by Priority, ascending. With
                    // the shown table that gives 11 entries: USD (10), CNY (20), EUR (30), CNH
                    // (40), GBP (50), CAD (60), RUR (70), AUD (80), RUB (90), JPY (100), HKD
                    // (110). ToList captures the sorted result, so the sort isn't repeated on each
                    // read.
                    realCurrencyListOrdered = CurrencyTypeList.Values.Where(p => !p.IsVirtual).OrderBy(o => o.Priority).ToList();
                }
                // Every caller gets the same List object. An Add, Remove or reorder by one caller
                // through the returned IList is therefore seen by all later readers.
                return realCurrencyListOrdered;
            }
        }

        /// <summary>
        /// Cache behind VirtualCurrencyListOrdered, filled on first read in the same way as the
        /// real list's cache.
        /// </summary>
        private static IList<CurrencyType> virtualCurrencyListOrdered;
        /// <summary>
        /// Gives the virtual entries in ascending Priority order. Like the real list, it is a
        /// snapshot from the first read that is shared by all callers.
        /// </summary>
        public static IList<CurrencyType> VirtualCurrencyListOrdered
        {
            get
            {
                if (virtualCurrencyListOrdered == null)
                {
                    // This is the real list's query with the filter inverted. With the shown table
                    // it starts BTC (10010), LTC (10020), PPC (10030), DOGE (10040) and ends with
                    // HYC (11550). The jump from XRP (10100) to PTS (10120) has no effect, because
                    // only relative order is used.
                    virtualCurrencyListOrdered = CurrencyTypeList.Values.Where(p => p.IsVirtual).OrderBy(o => o.Priority).ToList();
                }
                // Returns the cached list. Entries added to the dictionary after the first read
                // won't appear until the process restarts, since nothing resets the field.
                return virtualCurrencyListOrdered;
            }
        }

        /// <summary>
        /// Cache behind Not3LitterCurrencyList. Once assigned, the same list is returned on every
        /// later read.
        /// </summary>
        private static IList<CurrencyType> not3LitterCurrencyList;
        /// <summary>
        /// Collects every entry whose code is not exactly three characters long, whether it is real
        /// or virtual.
        /// </summary>
        public static IList<CurrencyType> Not3LitterCurrencyList
        {
            get
            {
                // This property builds its list with a loop rather than a LINQ query. The empty
                // list is stored in the field first and then filled in place.
                if (not3LitterCurrencyList == null)
                {
                    not3LitterCurrencyList = new List<CurrencyType>();
                    // Walks the dictionary values in enumeration order, so the result is not
                    // sorted by Priority. It also ignores IsVirtual: with the shown table every
                    // match is virtual, but a real entry with a two- or four-character code would
                    // be included just the same.
                    foreach (CurrencyType currency in CurrencyTypeList.Values)
                    {
                        // Only the length is tested. AC and 42 (two characters), DOGE (four),
                        // CINNI (five) and POINTS (six) pass, while BTC and USD (three) do not. An
                        // entry whose Code is null would throw NullReferenceException at this
                        // check.
                        if (currency.Code.Length != 3)
                        {
                            not3LitterCurrencyList.Add(currency);
                        }
                    }
                }
                // With the shown table this holds 23 entries: DOGE, CENT, MINT, TIPS, AC, BC, C2,
                // COMM, 42, CACH, CASH, CINNI, EMC2, FLAP, LEAF, MEOW, NYAN, POINTS, WC, KARM,
                // MOON, RBBT and ZEIT.
                return not3LitterCurrencyList;
            }
        }

        /// <summary>
        /// The master table, filled when the type is first used; every named property and all three
        /// lists read from it. A repeated key here would make Dictionary.Add throw during type
        /// initialization, and the whole class would become unusable, so each new entry needs an
        /// unused code (RUR and RUB are two separate keys). Lookups are case-sensitive because no
        /// comparer is given. The public setter lets outside code swap the whole dictionary: the
        /// named properties then read the new one, but any list already cached keeps the old
        /// entries.
        /// </summary>
        public static Dictionary<string, CurrencyType> CurrencyTypeList { get; set; } = new Dictionary<string, CurrencyType>
        {
            {"USD", new CurrencyType{Code= "USD", Priority = 10, IsVirtual=false, Symbol= "$", CanBeLocalCurrence = true, CanBeReferCurrence = true} },
            {"CNY", new CurrencyType{Code= "CNY", Priority = 20, IsVirtual=false, Symbol= "￥", CanBeLocalCurrence = true, CanBeReferCurrence = true} },
            {"EUR", new CurrencyType{Code= "EUR", Priority = 30, IsVirtual=false, Symbol= "€", CanBeLocalCurrence = true, CanBeReferCurrence = true} },
            {"CNH", new CurrencyType{Code= "CNH", Priority = 40, IsVirtual=false, Symbol= "￥"} },
            {"GBP", new CurrencyType{Code= "GBP", Priority = 50, IsVirtual=false, Symbol= "£", CanBeLocalCurrence = true } },
            {"CAD", new CurrencyType{Code= "CAD", Priority = 60, IsVirtual=false, Symbol= "$", CanBeLocalCurrence = true } },
            {"RUR", new CurrencyType{Code= "RUR", Priority = 70, IsVirtual=false, Symbol= "р.", CanBeLocalCurrence = true } },
            {"AUD", new CurrencyType{Code= "AUD", Priority = 80, IsVirtual=false, Symbol= "$" , CanBeLocalCurrence = true } },
            {"RUB", new CurrencyType{Code= "RUB", Priority = 90, IsVirtual=false, Symbol= "р.", CanBeLocalCurrence = true } },
            {"JPY", new CurrencyType{Code= "JPY", Priority = 100, IsVirtual=false, Symbol= "¥", CanBeLocalCurrence = true } },
            {"HKD", new CurrencyType{Code= "HKD", Priority = 110, IsVirtual=false, Symbol= "$", CanBeLocalCurrence = true } },

            {"BTC", new CurrencyType{Code= "BTC", Priority = 10010, IsVirtual=true, Symbol= "฿"} },
            {"LTC", new CurrencyType{Code= "LTC", Priority = 10020, IsVirtual=true, Symbol= "Ł"} },
            {"PPC", new CurrencyType{Code= "PPC", Priority = 10030, IsVirtual=true, Symbol= "PPC"} },
            {"DOGE", new CurrencyType{Code= "DOGE", Priority = 10040, IsVirtual=true, Symbol= "DOGE"} },
            {"NMC", new CurrencyType{Code= "NMC", Priority = 10050, IsVirtual=true, Symbol= "NMC"} },
            {"NVC", new CurrencyType{Code= "NVC", Priority = 10060, IsVirtual=true, Symbol= "NVC"} },
            {"TRC", new CurrencyType{Code= "TRC", Priority = 10070, IsVirtual=true, Symbol= "TRC"} },
            {"FTC", new CurrencyType{Code= "FTC", Priority = 10080, IsVirtual=true, Symbol= "FTC"} },
            {"XPM", new CurrencyType{Code= "XPM", Priority = 10090, IsVirtual=true, Symbol= "XPM"} },
            {"XRP", new CurrencyType{Code= "XRP", Priority = 10100, IsVirtual=true, Symbol= "XRP"} },
            {"PTS", new CurrencyType{Code= "PTS", Priority = 10120, IsVirtual=true, Symbol= "PTS"} },
            {"YBC", new CurrencyType{Code= "YBC", Priority = 10130, IsVirtual=true, Symbol= "YBC"} },
            {"BTQ", new CurrencyType{Code= "BTQ", Priority = 10140, IsVirtual=true, Symbol= "BTQ"} },
            {"CENT", new CurrencyType{Code= "CENT", Priority = 10150, IsVirtual=true, Symbol= "CENT"} },
            {"CNC", new CurrencyType{Code= "CNC", Priority = 10160, IsVirtual=true, Symbol= "CNC"} },
            {"DGC", new CurrencyType{Code= "DGC", Priority = 10170, IsVirtual=true, Symbol= "DGC"} },
            {"DVC", new CurrencyType{Code= "DVC", Priority = 10180, IsVirtual=true, Symbol= "DVC"} },
            {"EXC", new CurrencyType{Code= "EXC", Priority = 10190, IsVirtual=true, Symbol= "EXC"} },
            {"FRC", new CurrencyType{Code= "FRC", Priority = 10200, IsVirtual=true, Symbol= "FRC"} },
            {"IFC", new CurrencyType{Code= "IFC", Priority = 10210, IsVirtual=true, Symbol= "IFC"} },
            {"MAX", new CurrencyType{Code= "MAX", Priority = 10220, IsVirtual=true, Symbol= "MAX"} },
            {"MEC", new CurrencyType{Code= "MEC", Priority = 10230, IsVirtual=true, Symbol= "MEC"} },
            {"MINT", new CurrencyType{Code= "MINT", Priority = 10240, IsVirtual=true, Symbol= "MINT"} },
            {"MMC", new CurrencyType{Code= "MMC", Priority = 10250, IsVirtual=true, Symbol= "MMC"} },
            {"NET", new CurrencyType{Code= "NET", Priority = 10260, IsVirtual=true, Symbol= "NET"} },
            {"NXT", new CurrencyType{Code= "NXT", Priority = 10270, IsVirtual=true, Symbol= "NXT"} },
            {"QRK", new CurrencyType{Code= "QRK", Priority = 10280, IsVirtual=true, Symbol= "QRK"} },
            {"RED", new CurrencyType{Code= "RED", Priority = 10290, IsVirtual=true, Symbol= "RED"} },
            {"SRC", new CurrencyType{Code= "SRC", Priority = 10300, IsVirtual=true, Symbol= "SRC"} },
            {"TAG", new CurrencyType{Code= "TAG", Priority = 10310, IsVirtual=true, Symbol= "TAG"} },
            {"TIPS", new CurrencyType{Code= "TIPS", Priority = 10320, IsVirtual=true, Symbol= "TIPS"} },
            {"TIX", new CurrencyType{Code= "TIX", Priority = 10330, IsVirtual=true, Symbol= "TIX"} },
            {"VTC", new CurrencyType{Code= "VTC", Priority = 10340, IsVirtual=true, Symbol= "VTC"} },
            {"WDC", new CurrencyType{Code= "WDC", Priority = 10350, IsVirtual=true, Symbol= "WDC"} },
            {"XCP", new CurrencyType{Code= "XCP", Priority = 10360, IsVirtual=true, Symbol= "XCP"} },
            {"YAC", new CurrencyType{Code= "YAC", Priority = 10370, IsVirtual=true, Symbol= "YAC"} },
            {"ZCC", new CurrencyType{Code= "ZCC", Priority = 10380, IsVirtual=true, Symbol= "ZCC"} },
            {"ZET", new CurrencyType{Code= "ZET", Priority = 10390, IsVirtual=true, Symbol= "ZET"} },
            {"AC", new CurrencyType{Code= "AC", Priority = 10400, IsVirtual=true, Symbol= "AC"} },
            {"AUR", new CurrencyType{Code= "AUR", Priority = 10410, IsVirtual=true, Symbol= "AUR"} },
            {"BC", new CurrencyType{Code= "BC", Priority = 10420, IsVirtual=true, Symbol= "BC"} },
            {"BQC", new CurrencyType{Code= "BQC", Priority = 10430, IsVirtual=true, Symbol= "BQC"} },
            {"BTB", new CurrencyType{Code= "BTB", Priority = 10440, IsVirtual=true, Symbol= "BTB"} },
            {"BUK", new CurrencyType{Code= "BUK", Priority = 10450, IsVirtual=true, Symbol= "BUK"} },
            {"C2", new CurrencyType{Code= "C2", Priority = 10460, IsVirtual=true, Symbol= "C2"} },
            {"CDC", new CurrencyType{Code= "CDC", Priority = 10470, IsVirtual=true, Symbol= "CDC"} },
            {"COMM", new CurrencyType{Code= "COMM", Priority = 10480, IsVirtual=true, Symbol= "COMM"} },
            {"CMC", new CurrencyType{Code= "CMC", Priority = 10490, IsVirtual=true, Symbol= "CMC"} },
            {"DRK", new CurrencyType{Code= "DRK", Priority = 10500, IsVirtual=true, Symbol= "DRK"} },
            {"DTC", new CurrencyType{Code= "DTC", Priority = 10510, IsVirtual=true, Symbol= "DTC"} },
            {"FLT", new CurrencyType{Code= "FLT", Priority = 10520, IsVirtual=true, Symbol= "FLT"} },
            {"KDC", new CurrencyType{Code= "KDC", Priority = 10530, IsVirtual=true, Symbol= "KDC"} },
            {"NEC", new CurrencyType{Code= "NEC", Priority = 10540, IsVirtual=true, Symbol= "NEC"} },
            {"PRT", new CurrencyType{Code= "PRT", Priority = 10550, IsVirtual=true, Symbol= "PRT"} },
            {"42", new CurrencyType{Code= "42", Priority = 10560, IsVirtual=true, Symbol= "42"} },
            {"ALF", new CurrencyType{Code= "ALF", Priority = 10570, IsVirtual=true, Symbol= "ALF"} },
            {"AMC", new CurrencyType{Code= "AMC", Priority = 10580, IsVirtual=true, Symbol= "AMC"} },
            {"ANC", new CurrencyType{Code= "ANC", Priority = 10590, IsVirtual=true, Symbol= "ANC"} },
            {"ARG", new CurrencyType{Code= "ARG", Priority = 10600, IsVirtual=true, Symbol= "ARG"} },
            {"BCX", new CurrencyType{Code= "BCX", Priority = 10610, IsVirtual=true, Symbol= "BCX"} },
            {"BEN", new CurrencyType{Code= "BEN", Priority = 10620, IsVirtual=true, Symbol= "BEN"} },
            {"BET", new CurrencyType{Code= "BET", Priority = 10630, IsVirtual=true, Symbol= "BET"} },
            {"BTE", new CurrencyType{Code= "BTE", Priority = 10640, IsVirtual=true, Symbol= "BTE"} },
            {"BTG", new CurrencyType{Code= "BTG", Priority = 10650, IsVirtual=true, Symbol= "BTG"} },
            {"CACH", new CurrencyType{Code= "CACH", Priority = 10660, IsVirtual=true, Symbol= "CACH"} },
            {"CAP", new CurrencyType{Code= "CAP", Priority = 10670, IsVirtual=true, Symbol= "CAP"} },
            {"CASH", new CurrencyType{Code= "CASH", Priority = 10680, IsVirtual=true, Symbol= "CASH"} },
            {"CAT", new CurrencyType{Code= "CAT", Priority = 10690, IsVirtual=true, Symbol= "CAT"} },
            {"CGB", new CurrencyType{Code= "CGB", Priority = 10700, IsVirtual=true, Symbol= "CGB"} },
            {"CINNI", new CurrencyType{Code= "CINNI", Priority = 10710, IsVirtual=true, Symbol= "CINNI"} },
            {"CLR", new CurrencyType{Code= "CLR", Priority = 10720, IsVirtual=true, Symbol= "CLR"} },
            {"CRC", new CurrencyType{Code= "CRC", Priority = 10730, IsVirtual=true, Symbol= "CRC"} },
            {"CSC", new CurrencyType{Code= "CSC", Priority = 10740, IsVirtual=true, Symbol= "CSC"} },
            {"DEM", new CurrencyType{Code= "DEM", Priority = 10750, IsVirtual=true, Symbol= "DEM"} },
            {"DGB", new CurrencyType{Code= "DGB", Priority = 10760, IsVirtual=true, Symbol= "DGB"} },
            {"DMD", new CurrencyType{Code= "DMD", Priority = 10770, IsVirtual=true, Symbol= "DMD"} },
            {"EAC", new CurrencyType{Code= "EAC", Priority = 10780, IsVirtual=true, Symbol= "EAC"} },
            {"ELC", new CurrencyType{Code= "ELC", Priority = 10790, IsVirtual=true, Symbol= "ELC"} },
            {"EMC2", new CurrencyType{Code= "EMC2", Priority = 10800, IsVirtual=true, Symbol= "EMC2"} },
            {"EMD", new CurrencyType{Code= "EMD", Priority = 10810, IsVirtual=true, Symbol= "EMD"} },
            {"EXE", new CurrencyType{Code= "EXE", Priority = 10820, IsVirtual=true, Symbol= "EXE"} },
            {"EZC", new CurrencyType{Code= "EZC", Priority = 10830, IsVirtual=true, Symbol= "EZC"} },
            {"FFC", new CurrencyType{Code= "FFC", Priority = 10840, IsVirtual=true, Symbol= "FFC"} },
            {"FLAP", new CurrencyType{Code= "FLAP", Priority = 10850, IsVirtual=true, Symbol= "FLAP"} },
            {"FRK", new CurrencyType{Code= "FRK", Priority = 10860, IsVirtual=true, Symbol= "FRK"} },
            {"FST", new CurrencyType{Code= "FST", Priority = 10870, IsVirtual=true, Symbol= "FST"} },
            {"GDC", new CurrencyType{Code= "GDC", Priority = 10880, IsVirtual=true, Symbol= "GDC"} },
            {"GLC", new CurrencyType{Code= "GLC", Priority = 10890, IsVirtual=true, Symbol= "GLC"} },
            {"GLD", new CurrencyType{Code= "GLD", Priority = 10900, IsVirtual=true, Symbol= "GLD"} },
            {"GLX", new CurrencyType{Code= "GLX", Priority = 10910, IsVirtual=true, Symbol= "GLX"} },
            {"HBN", new CurrencyType{Code= "HBN", Priority = 10920, IsVirtual=true, Symbol= "HBN"} },
            {"HVC", new CurrencyType{Code= "HVC", Priority = 10930, IsVirtual=true, Symbol= "HVC"} },
            {"IXC", new CurrencyType{Code= "IXC", Priority = 10940, IsVirtual=true, Symbol= "IXC"} },
            {"JKC", new CurrencyType{Code= "JKC", Priority = 10950, IsVirtual=true, Symbol= "JKC"} },
            {"KGC", new CurrencyType{Code= "KGC", Priority = 10960, IsVirtual=true, Symbol= "KGC"} },
            {"LEAF", new CurrencyType{Code= "LEAF", Priority = 10970, IsVirtual=true, Symbol= "LEAF"} },
            {"LK7", new CurrencyType{Code= "LK7", Priority = 10980, IsVirtual=true, Symbol= "LK7"} },
            {"LKY", new CurrencyType{Code= "LKY", Priority = 10990, IsVirtual=true, Symbol= "LKY"} },
            {"LOT", new CurrencyType{Code= "LOT", Priority = 11000, IsVirtual=true, Symbol= "LOT"} },
            {"LYC", new CurrencyType{Code= "LYC", Priority = 11010, IsVirtual=true, Symbol= "LYC"} },
            {"MEOW", new CurrencyType{Code= "MEOW", Priority = 11020, IsVirtual=true, Symbol= "MEOW"} },
            {"MN1", new CurrencyType{Code= "MN1", Priority = 11030, IsVirtual=true, Symbol= "MN1"} },
            {"MN2", new CurrencyType{Code= "MN2", Priority = 11040, IsVirtual=true, Symbol= "MN2"} },
            {"MNC", new CurrencyType{Code= "MNC", Priority = 11050, IsVirtual=true, Symbol= "MNC"} },
            {"MRY", new CurrencyType{Code= "MRY", Priority = 11060, IsVirtual=true, Symbol= "MRY"} },
            {"MZC", new CurrencyType{Code= "MZC", Priority = 11070, IsVirtual=true, Symbol= "MZC"} },
            {"NAN", new CurrencyType{Code= "NAN", Priority = 11080, IsVirtual=true, Symbol= "NAN"} },
            {"NBL", new CurrencyType{Code= "NBL", Priority = 11090, IsVirtual=true, Symbol= "NBL"} },
            {"NRB", new CurrencyType{Code= "NRB", Priority = 11100, IsVirtual=true, Symbol= "NRB"} },
            {"NYAN", new CurrencyType{Code= "NYAN", Priority = 11110, IsVirtual=true, Symbol= "NYAN"} },
            {"ORB", new CurrencyType{Code= "ORB", Priority = 11120, IsVirtual=true, Symbol= "ORB"} },
            {"OSC", new CurrencyType{Code= "OSC", Priority = 11130, IsVirtual=true, Symbol= "OSC"} },
            {"PHS", new CurrencyType{Code= "PHS", Priority = 11140, IsVirtual=true, Symbol= "PHS"} },
            {"POINTS", new CurrencyType{Code= "POINTS", Priority = 11150, IsVirtual=true, Symbol= "POINTS"} },
            {"POT", new CurrencyType{Code= "POT", Priority = 11160, IsVirtual=true, Symbol= "POT"} },
            {"PXC", new CurrencyType{Code= "PXC", Priority = 11170, IsVirtual=true, Symbol= "PXC"} },
            {"PYC", new CurrencyType{Code= "PYC", Priority = 11180, IsVirtual=true, Symbol= "PYC"} },
            {"RDD", new CurrencyType{Code= "RDD", Priority = 11190, IsVirtual=true, Symbol= "RDD"} },
            {"RPC", new CurrencyType{Code= "RPC", Priority = 11200, IsVirtual=true, Symbol= "RPC"} },
            {"RYC", new CurrencyType{Code= "RYC", Priority = 11210, IsVirtual=true, Symbol= "RYC"} },
            {"SAT", new CurrencyType{Code= "SAT", Priority = 11220, IsVirtual=true, Symbol= "SAT"} },
            {"SBC", new CurrencyType{Code= "SBC", Priority = 11230, IsVirtual=true, Symbol= "SBC"} },
            {"SMC", new CurrencyType{Code= "SMC", Priority = 11240, IsVirtual=true, Symbol= "SMC"} },
            {"SPA", new CurrencyType{Code= "SPA", Priority = 11250, IsVirtual=true, Symbol= "SPA"} },
            {"SPT", new CurrencyType{Code= "SPT", Priority = 11260, IsVirtual=true, Symbol= "SPT"} },
            {"STR", new CurrencyType{Code= "STR", Priority = 11270, IsVirtual=true, Symbol= "STR"} },
            {"SXC", new CurrencyType{Code= "SXC", Priority = 11280, IsVirtual=true, Symbol= "SXC"} },
            {"TAK", new CurrencyType{Code= "TAK", Priority = 11290, IsVirtual=true, Symbol= "TAK"} },
            {"TEK", new CurrencyType{Code= "TEK", Priority = 11300, IsVirtual=true, Symbol= "TEK"} },
            {"TGC", new CurrencyType{Code= "TGC", Priority = 11310, IsVirtual=true, Symbol= "TGC"} },
            {"UNO", new CurrencyType{Code= "UNO", Priority = 11320, IsVirtual=true, Symbol= "UNO"} },
            {"UTC", new CurrencyType{Code= "UTC", Priority = 11330, IsVirtual=true, Symbol= "UTC"} },
            {"WC", new CurrencyType{Code= "WC", Priority = 11340, IsVirtual=true, Symbol= "WC"} },
            {"XJO", new CurrencyType{Code= "XJO", Priority = 11350, IsVirtual=true, Symbol= "XJO"} },
            {"ZED", new CurrencyType{Code= "ZED", Priority = 11360, IsVirtual=true, Symbol= "ZED"} },
            {"ADT", new CurrencyType{Code= "ADT", Priority = 11370, IsVirtual=true, Symbol= "ADT"} },
            {"ASC", new CurrencyType{Code= "ASC", Priority = 11380, IsVirtual=true, Symbol= "ASC"} },
            {"BAT", new CurrencyType{Code= "BAT", Priority = 11390, IsVirtual=true, Symbol= "BAT"} },
            {"COL", new CurrencyType{Code= "COL", Priority = 11400, IsVirtual=true, Symbol= "COL"} },
            {"CPR", new CurrencyType{Code= "CPR", Priority = 11410, IsVirtual=true, Symbol= "CPR"} },
            {"CTM", new CurrencyType{Code= "CTM", Priority = 11420, IsVirtual=true, Symbol= "CTM"} },
            {"DBL", new CurrencyType{Code= "DBL", Priority = 11430, IsVirtual=true, Symbol= "DBL"} },
            {"DMC", new CurrencyType{Code= "DMC", Priority = 11440, IsVirtual=true, Symbol= "DMC"} },
            {"ELP", new CurrencyType{Code= "ELP", Priority = 11450, IsVirtual=true, Symbol= "ELP"} },
            {"FLO", new CurrencyType{Code= "FLO", Priority = 11460, IsVirtual=true, Symbol= "FLO"} },
            {"GME", new CurrencyType{Code= "GME", Priority = 11470, IsVirtual=true, Symbol= "GME"} },
            {"KARM", new CurrencyType{Code= "KARM", Priority = 11480, IsVirtual=true, Symbol= "KARM"} },
            {"MEM", new CurrencyType{Code= "MEM", Priority = 11490, IsVirtual=true, Symbol= "MEM"} },
            {"MOON", new CurrencyType{Code= "MOON", Priority = 11500, IsVirtual=true, Symbol= "MOON"} },
            {"MST", new CurrencyType{Code= "MST", Priority = 11510, IsVirtual=true, Symbol= "MST"} },
            {"RBBT", new CurrencyType{Code= "RBBT", Priority = 11520, IsVirtual=true, Symbol= "RBBT"} },
            {"XNC", new CurrencyType{Code= "XNC", Priority = 11530, IsVirtual=true, Symbol= "XNC"} },
            {"ZEIT", new CurrencyType{Code= "ZEIT", Priority = 11540, IsVirtual=true, Symbol= "ZEIT"} },
            {"HYC", new CurrencyType{Code= "HYC", Priority = 11550, IsVirtual=true, Symbol= "HYC"} },
        };

        /// <summary>
        /// Each named property does a fresh dictionary lookup on every call and returns the shared
        /// instance stored under that key. If the key was removed, or the dictionary was replaced
        /// by one without it, the lookup throws KeyNotFoundException.
        /// </summary>
        public static CurrencyType CNY { get { return CurrencyTypeList["CNY"]; } }
        /// <summary>
        /// CNH is a separate instance from CNY even though both show ￥. It has neither flag set, so
        /// code that checks CanBeLocalCurrence treats the two differently.
        /// </summary>
        public static CurrencyType CNH { get { return CurrencyTypeList["CNH"]; } }
        /// <summary>
        /// USD has the lowest Priority in the table (10), so it is the first item of
        /// RealCurrencyListOrdered. It is also one of only three entries with CanBeReferCurrence
        /// set.
        /// </summary>
        public static CurrencyType USD { get { return CurrencyTypeList["USD"]; } }
        public static CurrencyType EUR { get { return CurrencyTypeList["EUR"]; } }
        public static CurrencyType GBP { get { return CurrencyTypeList["GBP"]; } }
        public static CurrencyType CAD { get { return CurrencyTypeList["CAD"]; } }
        /// <summary>
        /// RUR and RUB are two distinct instances under two keys, with the same symbol and both
        /// local flags set. Comparing them by reference gives false.
        /// </summary>
        public static CurrencyType RUR { get { return CurrencyTypeList["RUR"]; } }
        /// <summary>
        /// RUB sorts at priority 90, after AUD (80) and before JPY (100), so it sits apart from RUR
        /// (70) in the ordered real list.
        /// </summary>
        public static CurrencyType RUB { get { return CurrencyTypeList["RUB"]; } }
        public static CurrencyType AUD { get { return CurrencyTypeList["AUD"]; } }
        public static CurrencyType JPY { get { return CurrencyTypeList["JPY"]; } }
        /// <summary>
        /// HKD has the highest real priority (110), so it is the last item of
        /// RealCurrencyListOrdered.
        /// </summary>
        public static CurrencyType HKD { get { return CurrencyTypeList["HKD"]; } }
        /// <summary>
        /// BTC carries the lowest virtual priority (10010), so it is the first item of
        /// VirtualCurrencyListOrdered.
        /// </summary>
        public static CurrencyType BTC { get { return CurrencyTypeList["BTC"]; } }
        public static CurrencyType LTC { get { return CurrencyTypeList["LTC"]; } }
        public static CurrencyType PPC { get { return CurrencyTypeList["PPC"]; } }
        /// <summary>
        /// DOGE has a four-character code, so besides appearing in the virtual list it is also the
        /// first match in Not3LitterCurrencyList when the dictionary is enumerated in insertion
        /// order.
        /// </summary>
        public static CurrencyType DOGE { get { return CurrencyTypeList["DOGE"]; } }
        public static CurrencyType NMC { get { return CurrencyTypeList["NMC"]; } }
        public static CurrencyType NVC { get { return CurrencyTypeList["NVC"]; } }
        public static CurrencyType TRC { get { return CurrencyTypeList["TRC"]; } }
        public static CurrencyType FTC { get { return CurrencyTypeList["FTC"]; } }
        public static CurrencyType XPM { get { return CurrencyTypeList["XPM"]; } }
        public static CurrencyType XRP { get { return CurrencyTypeList["XRP"]; } }
        public static CurrencyType PTS { get { return CurrencyTypeList["PTS"]; } }
        public static CurrencyType YBC { get { return CurrencyTypeList["YBC"]; } }
        public static CurrencyType BTQ { get { return CurrencyTypeList["BTQ"]; } }
        /// <summary>
        /// CENT is another four-character code, so it is among the entries that
        /// Not3LitterCurrencyList collects.
        /// </summary>
        public static CurrencyType CENT { get { return CurrencyTypeList["CENT"]; } }
        public static CurrencyType CNC { get { return CurrencyTypeList["CNC"]; } }
        public static CurrencyType DGC { get { return CurrencyTypeList["DGC"]; } }
        public static CurrencyType DVC { get { return CurrencyTypeList["DVC"]; } }
        public static CurrencyType EXC { get { return CurrencyTypeList["EXC"]; } }
        public static CurrencyType FRC { get { return CurrencyTypeList["FRC"]; } }
        public static CurrencyType IFC { get { return CurrencyTypeList["IFC"]; } }
        public static CurrencyType MAX { get { return CurrencyTypeList["MAX"]; } }
        public static CurrencyType MEC { get { return CurrencyTypeList["MEC"]; } }
        public static CurrencyType MINT { get { return CurrencyTypeList["MINT"]; } }
        public static CurrencyType MMC { get { return CurrencyTypeList["MMC"]; } }
        public static CurrencyType NET { get { return CurrencyTypeList["NET"]; } }
        public static CurrencyType NXT { get { return CurrencyTypeList["NXT"]; } }
        public static CurrencyType QRK { get { return CurrencyTypeList["QRK"]; } }
        public static CurrencyType RED { get { return CurrencyTypeList["RED"]; } }
        public static CurrencyType SRC { get { return CurrencyTypeList["SRC"]; } }
        public static CurrencyType TAG { get { return CurrencyTypeList["TAG"]; } }
        /// <summary>
        /// TIPS is virtual with priority 10320, and its four-character code also puts it in
        /// Not3LitterCurrencyList.
        /// </summary>
        public static CurrencyType TIPS { get { return CurrencyTypeList["TIPS"]; } }
        public static CurrencyType TIX { get { return CurrencyTypeList["TIX"]; } }
        public static CurrencyType VTC { get { return CurrencyTypeList["VTC"]; } }
        public static CurrencyType WDC { get { return CurrencyTypeList["WDC"]; } }
        public static CurrencyType XCP { get { return CurrencyTypeList["XCP"]; } }
        public static CurrencyType YAC { get { return CurrencyTypeList["YAC"]; } }
        public static CurrencyType ZCC { get { return CurrencyTypeList["ZCC"]; } }
        public static CurrencyType ZET { get { return CurrencyTypeList["ZET"]; } }
        /// <summary>
        /// AC is one of the two-character codes; its accessor name and key are both AC.
        /// </summary>
        public static CurrencyType AC { get { return CurrencyTypeList["AC"]; } }
        public static CurrencyType AUR { get { return CurrencyTypeList["AUR"]; } }
        public static CurrencyType BC { get { return CurrencyTypeList["BC"]; } }
        public static CurrencyType BQC { get { return CurrencyTypeList["BQC"]; } }
        public static CurrencyType BTB { get { return CurrencyTypeList["BTB"]; } }
        public static CurrencyType BUK { get { return CurrencyTypeList["BUK"]; } }
        /// <summary>
        /// C2 mixes a letter and a digit. Because it starts with a letter it is a legal C#
        /// identifier and needs no prefix, unlike the entry keyed 42.
        /// </summary>
        public static CurrencyType C2 { get { return CurrencyTypeList["C2"]; } }
        public static CurrencyType CDC { get { return CurrencyTypeList["CDC"]; } }
        public static CurrencyType COMM { get { return CurrencyTypeList["COMM"]; } }
        public static CurrencyType CMC { get { return CurrencyTypeList["CMC"]; } }
        public static CurrencyType DRK { get { return CurrencyTypeList["DRK"]; } }
        public static CurrencyType DTC { get { return CurrencyTypeList["DTC"]; } }
        public static CurrencyType FLT { get { return CurrencyTypeList["FLT"]; } }
        public static CurrencyType KDC { get { return CurrencyTypeList["KDC"]; } }
        public static CurrencyType NEC { get { return CurrencyTypeList["NEC"]; } }
        public static CurrencyType PRT { get { return CurrencyTypeList["PRT"]; } }
        /// <summary>
        /// C# identifiers cannot start with a digit, so the entry keyed 42 is exposed as _42. The
        /// lookup still uses the plain key 42, and ToString on the result returns 42 without the
        /// underscore.
        /// </summary>
        public static CurrencyType _42 { get { return CurrencyTypeList["42"]; } }
        public static CurrencyType ALF { get { return CurrencyTypeList["ALF"]; } }
        public static CurrencyType AMC { get { return CurrencyTypeList["AMC"]; } }
        public static CurrencyType ANC { get { return CurrencyTypeList["ANC"]; } }
        public static CurrencyType ARG { get { return CurrencyTypeList["ARG"]; } }
        public static CurrencyType BCX { get { return CurrencyTypeList["BCX"]; } }
        public static CurrencyType BEN { get { return CurrencyTypeList["BEN"]; } }
        public static CurrencyType BET { get { return CurrencyTypeList["BET"]; } }
        public static CurrencyType BTE { get { return CurrencyTypeList["BTE"]; } }
        public static CurrencyType BTG { get { return CurrencyTypeList["BTG"]; } }
        public static CurrencyType CACH { get { return CurrencyTypeList["CACH"]; } }
        public static CurrencyType CAP { get { return CurrencyTypeList["CAP"]; } }
        public static CurrencyType CASH { get { return CurrencyTypeList["CASH"]; } }
        public static CurrencyType CAT { get { return CurrencyTypeList["CAT"]; } }
        public static CurrencyType CGB { get { return CurrencyTypeList["CGB"]; } }
        /// <summary>
        /// CINNI is a five-character code, one of the longer ones collected by
        /// Not3LitterCurrencyList.
        /// </summary>
        public static CurrencyType CINNI { get { return CurrencyTypeList["CINNI"]; } }
        public static CurrencyType CLR { get { return CurrencyTypeList["CLR"]; } }
        public static CurrencyType CRC { get { return CurrencyTypeList["CRC"]; } }
        public static CurrencyType CSC { get { return CurrencyTypeList["CSC"]; } }
        public static CurrencyType DEM { get { return CurrencyTypeList["DEM"]; } }
        public static CurrencyType DGB { get { return CurrencyTypeList["DGB"]; } }
        public static CurrencyType DMD { get { return CurrencyTypeList["DMD"]; } }
        public static CurrencyType EAC { get { return CurrencyTypeList["EAC"]; } }
        public static CurrencyType ELC { get { return CurrencyTypeList["ELC"]; } }
        /// <summary>
        /// EMC2 is four characters long, digit included, so the length check counts it as not
        /// three.
        /// </summary>
        public static CurrencyType EMC2 { get { return CurrencyTypeList["EMC2"]; } }
        public static CurrencyType EMD { get { return CurrencyTypeList["EMD"]; } }
        public static CurrencyType EXE { get { return CurrencyTypeList["EXE"]; } }
        public static CurrencyType EZC { get { return CurrencyTypeList["EZC"]; } }
        public static CurrencyType FFC { get { return CurrencyTypeList["FFC"]; } }
        public static CurrencyType FLAP { get { return CurrencyTypeList["FLAP"]; } }
        public static CurrencyType FRK { get { return CurrencyTypeList["FRK"]; } }
        public static CurrencyType FST { get { return CurrencyTypeList["FST"]; } }
        public static CurrencyType GDC { get { return CurrencyTypeList["GDC"]; } }
        public static CurrencyType GLC { get { return CurrencyTypeList["GLC"]; } }
        public static CurrencyType GLD { get { return CurrencyTypeList["GLD"]; } }
        public static CurrencyType GLX { get { return CurrencyTypeList["GLX"]; } }
        public static CurrencyType HBN { get { return CurrencyTypeList["HBN"]; } }
        public static CurrencyType HVC { get { return CurrencyTypeList["HVC"]; } }
        public static CurrencyType IXC { get { return CurrencyTypeList["IXC"]; } }
        public static CurrencyType JKC { get { return CurrencyTypeList["JKC"]; } }
        public static CurrencyType KGC { get { return CurrencyTypeList["KGC"]; } }
        public static CurrencyType LEAF { get { return CurrencyTypeList["LEAF"]; } }
        /// <summary>
        /// LK7 is exactly three characters even though it ends in a digit, so it does not appear in
        /// Not3LitterCurrencyList.
        /// </summary>
        public static CurrencyType LK7 { get { return CurrencyTypeList["LK7"]; } }
        public static CurrencyType LKY { get { return CurrencyTypeList["LKY"]; } }
        public static CurrencyType LOT { get { return CurrencyTypeList["LOT"]; } }
        public static CurrencyType LYC { get { return CurrencyTypeList["LYC"]; } }
        public static CurrencyType MEOW { get { return CurrencyTypeList["MEOW"]; } }
        public static CurrencyType MN1 { get { return CurrencyTypeList["MN1"]; } }
        public static CurrencyType MN2 { get { return CurrencyTypeList["MN2"]; } }
        public static CurrencyType MNC { get { return CurrencyTypeList["MNC"]; } }
        public static CurrencyType MRY { get { return CurrencyTypeList["MRY"]; } }
        public static CurrencyType MZC { get { return CurrencyTypeList["MZC"]; } }
        public static CurrencyType NAN { get { return CurrencyTypeList["NAN"]; } }
        public static CurrencyType NBL { get { return CurrencyTypeList["NBL"]; } }
        public static CurrencyType NRB { get { return CurrencyTypeList["NRB"]; } }
        public static CurrencyType NYAN { get { return CurrencyTypeList["NYAN"]; } }
        public static CurrencyType ORB { get { return CurrencyTypeList["ORB"]; } }
        public static CurrencyType OSC { get { return CurrencyTypeList["OSC"]; } }
        public static CurrencyType PHS { get { return CurrencyTypeList["PHS"]; } }
        /// <summary>
        /// POINTS is the longest code in the table at six characters. Its Symbol repeats the code
        /// like most virtual entries.
        /// </summary>
        public static CurrencyType POINTS { get { return CurrencyTypeList["POINTS"]; } }
        public static CurrencyType POT { get { return CurrencyTypeList["POT"]; } }
        public static CurrencyType PXC { get { return CurrencyTypeList["PXC"]; } }
        public static CurrencyType PYC { get { return CurrencyTypeList["PYC"]; } }
        public static CurrencyType RDD { get { return CurrencyTypeList["RDD"]; } }
        public static CurrencyType RPC { get { return CurrencyTypeList["RPC"]; } }
        public static CurrencyType RYC { get { return CurrencyTypeList["RYC"]; } }
        public static CurrencyType SAT { get { return CurrencyTypeList["SAT"]; } }
        public static CurrencyType SBC { get { return CurrencyTypeList["SBC"]; } }
        public static CurrencyType SMC { get { return CurrencyTypeList["SMC"]; } }
        public static CurrencyType SPA { get { return CurrencyTypeList["SPA"]; } }
        public static CurrencyType SPT { get { return CurrencyTypeList["SPT"]; } }
        public static CurrencyType STR { get { return CurrencyTypeList["STR"]; } }
        public static CurrencyType SXC { get { return CurrencyTypeList["SXC"]; } }
        public static CurrencyType TAK { get { return CurrencyTypeList["TAK"]; } }
        public static CurrencyType TEK { get { return CurrencyTypeList["TEK"]; } }
        public static CurrencyType TGC { get { return CurrencyTypeList["TGC"]; } }
        public static CurrencyType UNO { get { return CurrencyTypeList["UNO"]; } }
        /// <summary>
        /// UTC is just another virtual table entry, with priority 11330; its accessor returns that
        /// currency instance like every property here.
        /// </summary>
        public static CurrencyType UTC { get { return CurrencyTypeList["UTC"]; } }
        /// <summary>
        /// WC has a two-character code, and Not3LitterCurrencyList picks it up late in enumeration
        /// order even though its priority (11340) is high.
        /// </summary>
        public static CurrencyType WC { get { return CurrencyTypeList["WC"]; } }
        public static CurrencyType XJO { get { return CurrencyTypeList["XJO"]; } }
        public static CurrencyType ZED { get { return CurrencyTypeList["ZED"]; } }
        public static CurrencyType ADT { get { return CurrencyTypeList["ADT"]; } }
        public static CurrencyType ASC { get { return CurrencyTypeList["ASC"]; } }
        public static CurrencyType BAT { get { return CurrencyTypeList["BAT"]; } }
        public static CurrencyType COL { get { return CurrencyTypeList["COL"]; } }
        public static CurrencyType CPR { get { return CurrencyTypeList["CPR"]; } }
        public static CurrencyType CTM { get { return CurrencyTypeList["CTM"]; } }
        public static CurrencyType DBL { get { return CurrencyTypeList["DBL"]; } }
        public static CurrencyType DMC { get { return CurrencyTypeList["DMC"]; } }
        public static CurrencyType ELP { get { return CurrencyTypeList["ELP"]; } }
        public static CurrencyType FLO { get { return CurrencyTypeList["FLO"]; } }
        public static CurrencyType GME { get { return CurrencyTypeList["GME"]; } }
        /// <summary>
        /// KARM, like MOON, RBBT and ZEIT below, is a four-character code near the end of the
        /// table, so each of them is in Not3LitterCurrencyList.
        /// </summary>
        public static CurrencyType KARM { get { return CurrencyTypeList["KARM"]; } }
        public static CurrencyType MEM { get { return CurrencyTypeList["MEM"]; } }
        public static CurrencyType MOON { get { return CurrencyTypeList["MOON"]; } }
        public static CurrencyType MST { get { return CurrencyTypeList["MST"]; } }
        public static CurrencyType RBBT { get { return CurrencyTypeList["RBBT"]; } }
        public static CurrencyType XNC { get { return CurrencyTypeList["XNC"]; } }
        public static CurrencyType ZEIT { get { return CurrencyTypeList["ZEIT"]; } }
        /// <summary>
        /// HYC has the highest priority in the table (11550), so it is the last item of
        /// VirtualCurrencyListOrdered. A new virtual entry meant to sort after it needs a larger
        /// value.
        /// </summary>
        public static CurrencyType HYC { get { return CurrencyTypeList["HYC"]; } }
    }

}
