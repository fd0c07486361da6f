/*
 * Builds regular-expression pattern strings, not compiled Regex objects, for finding URLs and
 * e-mail addresses in text. GetUrlRegexString assembles its pattern from fragments chosen by the
 * four switch properties, so callers set those before calling it; the constructor's defaults make
 * only the protocol optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CroNERC.Core.Preprocessing.Tokenization
{
    public sealed class UrlRegexGenerator 
    {
        public bool ProtocolObligatory { get; set; }
        public bool DetectUsername { get; set; }
        public bool DetectIPAddress { get; set; }
        

        public bool RestrictTopLevelDomains { get; set; }
        public List<String> RestrictTopLevelDomainsList { get; private set; }

        public UrlRegexGenerator()
        {
            this.ProtocolObligatory = false;
            this.DetectUsername = true;
            this.DetectIPAddress = true;

            this.RestrictTopLevelDomains = true;

            // Joined with "|" into an alternation when RestrictTopLevelDomains is true; the list
            // itself stays mutable.
            string[] topLevelDomainsArray = "al|ad|am|at|az|by|be|ba|bg|hr|cy|cz|dk|ee|fo|fi|fr|ge|de|gi|gr|hu|is|ie|im|it|je|lv|li|lt|lu|mt|md|nl|no|pl|pt|ro|ru|es|se|ch|ua|uk|yu|jp|com|org|net|edu|gov|mil|biz|info".Split('|');
            this.RestrictTopLevelDomainsList = new List<String>(topLevelDomainsArray);
        }

        public string GetUrlRegexString()
        {
            // Accepts "file:\\" or lowercase letters followed by "://"; the trailing "?" makes the
            // protocol optional.
            String urlRegex = "\\b((file:\\\\)|([a-z]+://))" + ((this.ProtocolObligatory) ? "" : "?");

            if (this.DetectUsername)
            {
                urlRegex += "(([0-9a-zA-Z_!~*'().&=+$%-]+:)?[0-9a-zA-Z_!~*'().&=+$%-]+@)?";
            }

            if (this.DetectIPAddress)
            {
                urlRegex += "((([0-9]{1,3}\\.){3}[0-9]{1,3})|";
            }

            urlRegex += "([0-9a-zA-Z_!~*'()-]+\\.)*";

            // The last label before the top-level domain starts and ends alphanumeric and spans 1
            // to 63 characters, e.g. "a." or "my-site.".
            urlRegex += "([0-9a-zA-Z][0-9a-zA-Z-]{0,61})?[0-9a-zA-Z]\\.";

            if (this.RestrictTopLevelDomains)
            {
                urlRegex += "(" + String.Join("|", this.RestrictTopLevelDomainsList.ToArray()) + ")";
            } else
            {
                urlRegex += "[a-zA-Z]{2,6}";
            }

            if (DetectIPAddress)
            {
                urlRegex += ")";
            }

            // Optional port of one to five digits, e.g. ":8080".
            urlRegex += "(:[0-9]{1,5})?";

		    // Path of one or more "/segment" parts with optional trailing slash, otherwise just an
		    // optional slash.
		    urlRegex += "(((/[0-9a-zA-Z_!~*'().;?:@&=+$,%#-]+)+/?)|";
		    urlRegex += "(/?))\\b";
		
		    return urlRegex;
        }

        public string GetUrlRegexString2()
        {
            String textChar = "[a-z]";
            String upperTextChar = "[A-Z]";
            String digitChar = "[0-9]";
            String urlNormalChar = "[=+|\\\\>/$^~`]|" + textChar + "|" + upperTextChar + "|" + digitChar;
            String urlSpecialChar = "[!@#%&*()_+\\-\\[\\];',.:\"{}?]";
            String urlProtocol = "(" + textChar + "://)?";
	        String leftUrl = urlProtocol + "(" + urlSpecialChar + "*(" + urlNormalChar + "|>)+)+";
		    // The second branch starts with a literal "<".
		    String rightUrl = "<" + urlProtocol + "((" + urlSpecialChar + "|>)*" + urlNormalChar + "+)+";
		
		    String url = leftUrl + "|" + rightUrl;
		
		    return url;
        }

        public string GetEmailRegexString()
        {
            String emailRegex = "\\b(mailto:)?([a-zA-Z0-9_\\-\\.]+)(@|A)((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)"
			    + "|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)\\b";
		
		    return emailRegex;
        }


    }
}
