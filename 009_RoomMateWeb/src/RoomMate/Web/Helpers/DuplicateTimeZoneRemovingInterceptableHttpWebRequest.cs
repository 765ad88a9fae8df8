/*
 * Rewrites XML response bodies so that time zone elements with known Ids get their child
 * definitions replaced before the caller reads the body. The request class hands a private
 * transformer to its InterceptableHttpWebRequest base. The transformer parses text/xml bodies into
 * an XDocument and scans StartTimeZone and EndTimeZone elements in the EWS types namespace. For
 * each one whose Id appears in a static table, it swaps the element's children for the stored
 * definition. If the body is not XML, fails to parse, or has no matching Id, the original string
 * is returned untouched; otherwise the changed document is serialized back.
 */
using Tallerel;
using Tallerel.Net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using static Tallerel.UncategorizedLogEvents;

namespace RoomMate.Web.Helpers
{
    /// <summary>
    /// This is a dirty hack to ensure the internal Exchange service methods that check the timezone settings
    /// for the exchange server will not fail.
    /// See the EWS issues at: https://github.com/OfficeDev/ews-managed-api/issues
    /// Specifically: https://github.com/OfficeDev/ews-managed-api/issues/26
    /// Technical Details: https://social.msdn.microsoft.com/Forums/en-US/a4c78fcc-16d8-4b04-8832-384256ed3bc5/free-busy-information-failed-with-error-the-corresponding-vtimezone-for-this-event-was-not?forum=os_exchangeprotocols
    /// </summary>
    public class DuplicateTimeZoneRemovingInterceptableHttpWebRequest
        : InterceptableHttpWebRequest
    {
        /// <summary>
        /// Each instance gets its own transformer, but the transformer holds no instance state, so
        /// the only data shared between requests is the static definitions table.
        /// </summary>
        public DuplicateTimeZoneRemovingInterceptableHttpWebRequest(Uri uri)
            : base(uri, new DuplicateTimeZoneRemovingHttpWebResponseTransformer())
        {
        }

        /// <summary>
        /// Implements IHttpWebResponseTransformer with TransformResponse as its only instance
        /// member; every other member, including ParseElement, is static, so one instance can serve
        /// any number of responses.
        /// </summary>
        private class DuplicateTimeZoneRemovingHttpWebResponseTransformer
            : IHttpWebResponseTransformer
        {
            /// <summary>
            /// Keyed by the exact Id attribute value with the default case-sensitive comparison, so
            /// an Id that differs only in case or spacing is left alone. Each value is one wrapper
            /// element whose own name is discarded; only its t:Periods, t:TransitionsGroups and
            /// t:Transitions children are copied in. The strings use the t prefix without declaring
            /// it, so they must be parsed through ParseElement with a namespace manager rather than
            /// with XElement.Parse. The code here only reads this table.
            /// </summary>
            private static Dictionary<string, string> TimeZoneDefinitions = new Dictionary<string, string>()
            {
                {"Argentina Standard Time", "<ArgentinaStandardTimeFix>\r\n<t:Periods>\r\n      <t:Period Bias=\"PT3H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/1-Standard\" />\r\n      <t:Period Bias=\"PT2H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/2007-Daylight\" />\r\n      <t:Period Bias=\"PT3H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/2007-Standard\" />      \r\n      <t:Period Bias=\"PT2H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/2008-Daylight\" />\r\n      <t:Period Bias=\"PT3H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/2008-Standard\" />\r\n      <t:Period Bias=\"PT3H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Argentina Standard Time/2010-Standard\" />\r\n    </t:Periods>\r\n    <t:TransitionsGroups>\r\n      <t:TransitionsGroup Id=\"0\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/1-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"1\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/2007-Standard</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>1</t:Month>\r\n          <t:DayOfWeek>Monday</t:DayOfWeek>\r\n          <t:Occurrence>1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/2007-Daylight</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>12</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>-1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"2\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/2008-Standard</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>3</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>3</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/2008-Daylight</t:To>\r\n          <t:TimeOffset>PT23H59M59.999S</t:TimeOffset>\r\n          <t:Month>10</t:Month>\r\n          <t:DayOfWeek>Saturday</t:DayOfWeek>\r\n          <t:Occurrence>3</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"3\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Argentina Standard Time/2010-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n    </t:TransitionsGroups>\r\n    <t:Transitions>\r\n      <t:Transition>\r\n        <t:To Kind=\"Group\">0</t:To>\r\n      </t:Transition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">1</t:To>\r\n        <t:DateTime>2007-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">2</t:To>\r\n        <t:DateTime>2008-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">3</t:To>\r\n        <t:DateTime>2010-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n    </t:Transitions>\r\n</ArgentinaStandardTimeFix>"},
                {"W. Australia Standard Time", "<WAustraliaStandardTimeFix>\r\n    <t:Periods>\r\n      <t:Period Bias=\"-PT8H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/1-Standard\" />\r\n      <t:Period Bias=\"-PT9H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2006-Daylight\" />\r\n      <t:Period Bias=\"-PT8H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2006-Standard\" />\r\n      <t:Period Bias=\"-PT9H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2007-Daylight\" />\r\n      <t:Period Bias=\"-PT8H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2007-Standard\" />\r\n      <t:Period Bias=\"-PT9H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2008-Daylight\" />      \r\n      <t:Period Bias=\"-PT8H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2008-Standard\" />\r\n      <t:Period Bias=\"-PT8H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/W. Australia Standard Time/2010-Standard\" />\r\n    </t:Periods>\r\n    <t:TransitionsGroups>\r\n      <t:TransitionsGroup Id=\"0\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/1-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"1\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2006-Standard</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>1</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2006-Daylight</t:To>\r\n          <t:TimeOffset>PT2H</t:TimeOffset>\r\n          <t:Month>12</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"2\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2007-Standard</t:To>\r\n          <t:TimeOffset>PT3H</t:TimeOffset>\r\n          <t:Month>3</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>-1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2007-Daylight</t:To>\r\n          <t:TimeOffset>PT2H</t:TimeOffset>\r\n          <t:Month>10</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>-1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"3\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2008-Daylight</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>1</t:Month>\r\n          <t:DayOfWeek>Thursday</t:DayOfWeek>\r\n          <t:Occurrence>1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2008-Standard</t:To>\r\n          <t:TimeOffset>PT3H</t:TimeOffset>\r\n          <t:Month>3</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>-1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"4\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/W. Australia Standard Time/2010-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n    </t:TransitionsGroups>\r\n    <t:Transitions>\r\n      <t:Transition>\r\n        <t:To Kind=\"Group\">0</t:To>\r\n      </t:Transition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">1</t:To>\r\n        <t:DateTime>2006-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">2</t:To>\r\n        <t:DateTime>2007-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">3</t:To>\r\n        <t:DateTime>2008-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">4</t:To>\r\n        <t:DateTime>2010-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n    </t:Transitions>\r\n</WAustraliaStandardTimeFix>"},
                {"Mauritius Standard Time", "<MauritiusStandardTimeFix>\r\n    <t:Periods>\r\n      <t:Period Bias=\"-PT4H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Mauritius Standard Time/1-Standard\" />\r\n      <t:Period Bias=\"-PT5H\" Name=\"Daylight\" Id=\"trule:Microsoft/Registry/Mauritius Standard Time/2008-Daylight\" />\r\n\t\t\t<t:Period Bias=\"-PT4H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Mauritius Standard Time/2008-Standard\" />\r\n      <t:Period Bias=\"-PT4H\" Name=\"Standard\" Id=\"trule:Microsoft/Registry/Mauritius Standard Time/2010-Standard\" />\r\n    </t:Periods>\r\n    <t:TransitionsGroups> \r\n      <t:TransitionsGroup Id=\"0\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Mauritius Standard Time/1-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"1\">\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Mauritius Standard Time/2008-Daylight</t:To>\r\n          <t:TimeOffset>PT0H</t:TimeOffset>\r\n          <t:Month>1</t:Month>\r\n          <t:DayOfWeek>Thursday</t:DayOfWeek>\r\n          <t:Occurrence>1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n        <t:RecurringDayTransition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Mauritius Standard Time/2008-Standard</t:To>\r\n          <t:TimeOffset>PT2H</t:TimeOffset>\r\n          <t:Month>3</t:Month>\r\n          <t:DayOfWeek>Sunday</t:DayOfWeek>\r\n          <t:Occurrence>-1</t:Occurrence>\r\n        </t:RecurringDayTransition>\r\n      </t:TransitionsGroup>\r\n      <t:TransitionsGroup Id=\"2\">\r\n        <t:Transition>\r\n          <t:To Kind=\"Period\">trule:Microsoft/Registry/Mauritius Standard Time/2010-Standard</t:To>\r\n        </t:Transition>\r\n      </t:TransitionsGroup>\r\n    </t:TransitionsGroups>\r\n    <t:Transitions>\r\n      <t:Transition>\r\n        <t:To Kind=\"Group\">0</t:To>\r\n      </t:Transition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">1</t:To>\r\n        <t:DateTime>2008-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n      <t:AbsoluteDateTransition>\r\n        <t:To Kind=\"Group\">2</t:To>\r\n        <t:DateTime>2010-01-01T00:00:00</t:DateTime>\r\n      </t:AbsoluteDateTransition>\r\n    </t:Transitions>\r\n</MauritiusStandardTimeFix>"}
            };

            public string TransformResponse(HttpWebResponse response, string responseContent)
            {
                // Null here means the body is not text/xml or could not be parsed.
                XDocument doc = GetDocument(response, responseContent);
                // The short-circuit matters here. FixCorruptTimeZoneDefinitions changes doc, so it
                // runs only when a document exists, and a false result (nothing replaced) falls
                // through to return the original string.
                if (doc != null && FixCorruptTimeZoneDefinitions(doc))
                {
                    // XDocument.ToString omits the XML declaration, so the declaration is
                    // prepended when present, and a null Declaration concatenates as empty.
                    // SaveOptions.None produces indented output, so the returned body is
                    // reformatted as well as changed.
                    return doc.Declaration?.ToString() + doc.ToString(SaveOptions.None);
                }

                // Returning the original string instead of reserializing keeps untouched responses
                // exactly as received.
                return responseContent;
            }

            private static XDocument GetDocument(HttpWebResponse response, string responseContent)
            {
                // Only bodies whose content type begins with text/xml, in any letter case, are
                // parsed. For example "text/xml; charset=utf-8" qualifies, while
                // application/soap+xml returns null without parsing.
                if (response.ContentType.StartsWith("text/xml", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        return XDocument.Parse(responseContent);
                    }
                    catch (Exception ex)
                    {
                        // Parse failures are logged with the whole body and swallowed, so a
                        // malformed response still reaches the caller unchanged instead of
                        // throwing here.
                        Log.Error(Uncategorized_386, "Error parsing xml document: " + responseContent, ex);
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns true if at least one StartTimeZone or EndTimeZone element anywhere in the
            /// document had its children replaced.
            /// </summary>
            private static bool FixCorruptTimeZoneDefinitions(XDocument document)
            {
                // Both passes are stored in separate variables before combining. Writing them as
                // one || expression would skip the EndTimeZone pass whenever the StartTimeZone
                // pass had already changed something.
                bool startFixed = FixCorruptTimeZoneDefinitions(document, "StartTimeZone");
                bool endFixed = FixCorruptTimeZoneDefinitions(document, "EndTimeZone");
                return startFixed || endFixed;
            }

            /// <summary>
            /// Walks every descendant with the given local name in the EWS types namespace, at any
            /// depth, and reports whether any of them was replaced; with no matching elements it
            /// returns false.
            /// </summary>
            private static bool FixCorruptTimeZoneDefinitions(XDocument document, string timeZoneElementName)
            {
                bool changesMade = false;
                foreach (XElement startTimeZone
                    in document.Descendants(
                        XName.Get(timeZoneElementName,
                                  "http://schemas.microsoft.com/exchange/services/2006/types"))
                )
                {
                    // Each matched element is expected to carry an unprefixed Id attribute, whose
                    // value is used unchanged as the lookup key.
                    string key = startTimeZone.Attribute("Id").Value;
                    string timeZoneDefinition;
                    // Ids not in the table, such as "UTC", leave both the element and changesMade
                    // as they were.
                    if (TimeZoneDefinitions.TryGetValue(key, out timeZoneDefinition))
                    {
                        //Need to ensure the namespaces are defined
                        XmlNamespaceManager mngr = new XmlNamespaceManager(new NameTable());
                        // Binding the t prefix to the types namespace lets the stored fragment's
                        // t:Periods and sibling elements resolve, because the reader rejects an
                        // undeclared prefix.
                        mngr.AddNamespace("t", "http://schemas.microsoft.com/exchange/services/2006/types");
                        // The definition is parsed again for each matched element, so every
                        // replacement gets its own node tree.
                        XElement newTimeZoneElement = ParseElement(timeZoneDefinition, mngr);
                        // ReplaceNodes removes all existing child nodes, including text, but keeps
                        // the element's attributes such as Id. The wrapper element itself is not
                        // inserted, only its children. For example, a StartTimeZone with Id
                        // "Mauritius Standard Time" ends up holding the t:Periods,
                        // t:TransitionsGroups and t:Transitions elements from that entry in place
                        // of whatever it held before.
                        startTimeZone.ReplaceNodes(newTimeZoneElement.Nodes());
                        // Set on each replacement, so a single match anywhere in the document is
                        // enough for the caller to reserialize it.
                        changesMade = true;
                    }
                }

                return changesMade;
            }

            /// <summary>
            /// Parses a fragment whose namespace prefixes are not declared in the string itself,
            /// resolving them through the given manager, and returns its root element.
            /// </summary>
            static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
            {
                // The context supplies only the prefix bindings from mngr: no separate name table,
                // no xml:lang, and XmlSpace.None.
                var XmlCtx = new XmlParserContext(null, mngr, null, XmlSpace.None);
                // Element fragment mode lets the reader accept the string as element content;
                // XElement.Load then reads from the first element, which in each table entry is
                // the wrapper.
                var tr = new XmlTextReader(strXml, XmlNodeType.Element, XmlCtx);
                return XElement.Load(tr);
            }
        }
    }
}
