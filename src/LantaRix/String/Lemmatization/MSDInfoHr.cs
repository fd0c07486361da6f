/*
 * Holds a static table of the HR MSD tagset and uses it to turn tag strings into readable text and
 * to read a word's case. The static constructor fills categories, keyed by a tag's first
 * character. Each category holds an ordered list of subcategories whose position matches the tag
 * position after the category letter: tag character i is read through SubCategories[i - 1].
 * DecodeMSD and GetCase read this table, while IsNominative checks tag characters directly without
 * it. Because the order of the SubCategories.Add calls defines the tag layout, reordering them
 * changes how every tag is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LantaRix.String.Lemmatization
{
    /// <summary>
    /// HR MSD tagset described at http://nl.ijs.si/ME/V4/msd/html/msd-hr.html
    /// </summary>
    public static class MSDInfoHr
    {
        // character used to replace substituent characters
        private const char MsdAnyValue = '-';

        /// <summary>
        /// A part-of-speech entry. DecodeMSD prints its Name, and its SubCategories list is indexed
        /// by tag position minus one.
        /// </summary>
        private class MSDCategory
        {
            public string Name
            {
                get;
                private set;
            }

            public List<MSDSubCategory> SubCategories
            {
                get;
                private set;
            }

            public MSDCategory(string name)
            {
                Name = name;
                SubCategories = new List<MSDSubCategory>();
            }
        }

        /// <summary>
        /// One attribute slot of a tag. Values maps each allowed code character to its description
        /// and may stay empty; an empty slot still holds its position in the tag.
        /// </summary>
        private class MSDSubCategory
        {
            public string Name
            {
                get;
                private set;
            }

            public Dictionary<char, string> Values
            {
                get;
                private set;
            }

            public MSDSubCategory(string name)
            {
                Name = name;
                Values = new Dictionary<char, string>();
            }

            /// <summary>
            /// Dictionary.Add throws on a repeated code, so a duplicate within one subcategory
            /// would make the static constructor fail and the whole class unusable.
            /// </summary>
            public void Add(char code, string description)
            {
                Values.Add(code, description);
            }
        }

        /// <summary>
        /// Keyed by the category letter that starts a tag; it is filled once by the static
        /// constructor and not changed afterwards.
        /// </summary>
        private static Dictionary<char, MSDCategory> categories;
        
        static MSDInfoHr()
        {
            categories = new Dictionary<char, MSDCategory>();

            MSDCategory catN = new MSDCategory("Noun");
            categories.Add('N', catN);

            // Noun slots in order, at tag positions 1 to 10: Type, Gender, Number, Case,
            // Definiteness, Clitic, Animate, Owner_Number, Owner_Person, Owned_Number.
            MSDSubCategory subN = new MSDSubCategory("Type");
            subN.Add('c', "common");
            subN.Add('p', "proper");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Gender");
            subN.Add('m', "masculine");
            subN.Add('f', "feminine");
            subN.Add('n', "neuter");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Number");
            subN.Add('s', "singular");
            subN.Add('p', "plural");
            catN.SubCategories.Add(subN);

            // Index 3 of the noun list, which GetCase reads from tag character 4; moving this slot
            // would break that lookup.
            subN = new MSDSubCategory("Case");
            subN.Add('n', "nominative");
            subN.Add('g', "genitive");
            subN.Add('d', "dative");
            subN.Add('a', "accusative");
            subN.Add('v', "vocative");
            subN.Add('l', "locative");
            subN.Add('i', "instrumental");
            catN.SubCategories.Add(subN);

            // Empty slots still take a position, so Animate stays at tag position 7. Any character
            // other than '-' in an empty slot decodes as 'unknown value'.
            subN = new MSDSubCategory("Definiteness");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Clitic");
            catN.SubCategories.Add(subN);

            // Animate sits at position 7, after the two empty slots Definiteness and Clitic.
            subN = new MSDSubCategory("Animate");
            subN.Add('n', "no");
            subN.Add('y', "yes");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Owner_Number");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Owner_Person");
            catN.SubCategories.Add(subN);

            subN = new MSDSubCategory("Owned_Number");
            catN.SubCategories.Add(subN);


            MSDCategory catV = new MSDCategory("Verb");
            categories.Add('V', catV);

            // Verb slots are Type, VForm, Tense, Person, Number, Gender, Voice and Negative at tag
            // positions 1 to 8. Verbs have no case slot, so GetCase returns null for them.
            MSDSubCategory subV = new MSDSubCategory("Type");
            subV.Add('m', "main");
            subV.Add('a', "auxiliary");
            subV.Add('o', "modal");
            subV.Add('c', "copula");
            catV.SubCategories.Add(subV);

            // For example, 'Vmn' decodes as main, infinitive.
            subV = new MSDSubCategory("VForm");
            subV.Add('i', "indicative");
            subV.Add('m', "imperative");
            subV.Add('c', "conditional");
            subV.Add('n', "infinitive");
            subV.Add('p', "participle");
            catV.SubCategories.Add(subV);

            subV = new MSDSubCategory("Tense");
            subV.Add('p', "present");
            subV.Add('i', "imperfect");
            subV.Add('f', "future");
            subV.Add('s', "past");
            subV.Add('l', "pluperfect");
            subV.Add('a', "aorist");
            catV.SubCategories.Add(subV);

            // Person codes are digits, so in a tag such as 'Vmip3s' position 4 decodes as 'third'
            // and position 5 as 'singular'.
            subV = new MSDSubCategory("Person");
            subV.Add('1', "first");
            subV.Add('2', "second");
            subV.Add('3', "third");
            catV.SubCategories.Add(subV);

            subV = new MSDSubCategory("Number");
            subV.Add('s', "singular");
            subV.Add('p', "plural");
            catV.SubCategories.Add(subV);

            subV = new MSDSubCategory("Gender");
            subV.Add('m', "masculine");
            subV.Add('f', "feminine");
            subV.Add('n', "neuter");
            catV.SubCategories.Add(subV);

            subV = new MSDSubCategory("Voice");
            subV.Add('a', "active");
            subV.Add('p', "passive");
            catV.SubCategories.Add(subV);

            subV = new MSDSubCategory("Negative");
            subV.Add('n', "no");
            subV.Add('y', "yes");
            catV.SubCategories.Add(subV);


            MSDCategory catA = new MSDCategory("Adjective");
            categories.Add('A', catA);

            // Adjective Type and Degree take positions 1 and 2, which pushes Case to index 4;
            // GetCase reads it from tag character 5.
            MSDSubCategory subA = new MSDSubCategory("Type");
            subA.Add('f', "qualificative");
            subA.Add('s', "possessive");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Degree");
            subA.Add('p', "positive");
            subA.Add('c', "comparative");
            subA.Add('s', "superlative");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Gender");
            subA.Add('m', "masculine");
            subA.Add('f', "feminine");
            subA.Add('n', "neuter");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Number");
            subA.Add('s', "singular");
            subA.Add('p', "plural");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Case");
            subA.Add('n', "nominative");
            subA.Add('g', "genitive");
            subA.Add('d', "dative");
            subA.Add('a', "accusative");
            subA.Add('v', "vocative");
            subA.Add('l', "locative");
            subA.Add('i', "instrumental");
            catA.SubCategories.Add(subA);

            // Unlike the noun slot of the same name, adjective Definiteness has codes, so 'y' here
            // decodes as 'yes'.
            subA = new MSDSubCategory("Definiteness");
            subA.Add('n', "no");
            subA.Add('y', "yes");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Clitic");
            catA.SubCategories.Add(subA);

            subA = new MSDSubCategory("Animate");
            subA.Add('n', "no");
            subA.Add('y', "yes");
            catA.SubCategories.Add(subA);


            MSDCategory catP = new MSDCategory("Pronoun");
            categories.Add('P', catP);

            // Pronoun slots are Type, Person, Gender, Number, Case, Owner_Number, Owner_Gender,
            // Clitic, Referent_Type, Syntactic_Type, Definiteness and Animate, so Case sits at
            // index 4 for GetCase.
            MSDSubCategory subP = new MSDSubCategory("Type");
            subP.Add('p', "personal");
            subP.Add('d', "demonstrative");
            subP.Add('i', "indefinite");
            subP.Add('s', "possessive");
            subP.Add('q', "interrogative");
            subP.Add('r', "relative");
            subP.Add('x', "reflexive");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Person");
            subP.Add('1', "first");
            subP.Add('2', "second");
            subP.Add('3', "third");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Gender");
            subP.Add('m', "masculine");
            subP.Add('f', "feminine");
            subP.Add('n', "neuter");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Number");
            subP.Add('s', "singular");
            subP.Add('p', "plural");
            catP.SubCategories.Add(subP);

            // For example, 'Pp1msn' decodes as personal, first, masculine, singular, nominative,
            // and IsNominative sees 'n' at character 5.
            subP = new MSDSubCategory("Case");
            subP.Add('n', "nominative");
            subP.Add('g', "genitive");
            subP.Add('d', "dative");
            subP.Add('a', "accusative");
            subP.Add('v', "vocative");
            subP.Add('l', "locative");
            subP.Add('i', "instrumental");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Owner_Number");
            subP.Add('s', "singular");
            subP.Add('p', "plural");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Owner_Gender");
            subP.Add('m', "masculine");
            subP.Add('f', "feminine");
            subP.Add('n', "neuter");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Clitic");
            subP.Add('n', "no");
            subP.Add('y', "yes");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Referent_Type");
            subP.Add('p', "personal");
            subP.Add('s', "possessive");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Syntactic_Type");
            subP.Add('n', "nominal");
            subP.Add('a', "adjectival");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Definiteness");
            catP.SubCategories.Add(subP);

            subP = new MSDSubCategory("Animate");
            subP.Add('n', "no");
            subP.Add('y', "yes");
            catP.SubCategories.Add(subP);


            // Determiner and Article get no slots, so DecodeMSD prints only the tag and category
            // lines for them and ignores the rest of the tag.
            MSDCategory catD = new MSDCategory("Determiner");
            categories.Add('D', catD);


            MSDCategory catT = new MSDCategory("Article");
            categories.Add('T', catT);


            MSDCategory catR = new MSDCategory("Adverb");
            categories.Add('R', catR);
            
            // Adverb tags have two slots; DecodeMSD's bounds check skips any further characters.
            MSDSubCategory subR = new MSDSubCategory("Type");
            subR.Add('g', "general");
            catR.SubCategories.Add(subR);

            subR = new MSDSubCategory("Degree");
            subR.Add('p', "positive");
            subR.Add('c', "comparative");
            subR.Add('s', "superlative");
            catR.SubCategories.Add(subR);


            MSDCategory catS = new MSDCategory("Adposition");
            categories.Add('S', catS);

            // Adposition Case lists no nominative or vocative code, and GetCase does not handle
            // 'S' tags at all.
            MSDSubCategory subS = new MSDSubCategory("Type");
            subS.Add('p', "preposition");
            catS.SubCategories.Add(subS);

            // Formation sits at position 2, so 'Sps' decodes as preposition, simple.
            subS = new MSDSubCategory("Formation");
            subS.Add('s', "simple");
            subS.Add('c', "compound");
            catS.SubCategories.Add(subS);

            subS = new MSDSubCategory("Case");
            subS.Add('g', "genitive");
            subS.Add('d', "dative");
            subS.Add('a', "accusative");
            subS.Add('l', "locative");
            subS.Add('i', "instrumental");
            catS.SubCategories.Add(subS);


            MSDCategory catC = new MSDCategory("Conjunction");
            categories.Add('C', catC);

            // Conjunction has only Type and Formation; for example, 'Cs' decodes as subordinating.
            MSDSubCategory subC = new MSDSubCategory("Type");
            subC.Add('c', "coordinating");
            subC.Add('s', "subordinating");
            catC.SubCategories.Add(subC);

            subC = new MSDSubCategory("Formation");
            subC.Add('s', "simple");
            subC.Add('c', "compound");
            catC.SubCategories.Add(subC);


            MSDCategory catM = new MSDCategory("Numeral");
            categories.Add('M', catM);

            // The first four numeral slots follow the noun layout, so GetCase reads the
            // case-valued Form slot at index 3 from tag character 4.
            MSDSubCategory subM = new MSDSubCategory("Type");
            subM.Add('c', "cardinal");
            subM.Add('o', "ordinal");
            subM.Add('m', "multiple");
            subM.Add('s', "special");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Gender");
            subM.Add('m', "masculine");
            subM.Add('f', "feminine");
            subM.Add('n', "neuter");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Number");
            subM.Add('s', "singular");
            subM.Add('p', "plural");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Form");
            subM.Add('n', "nominative");
            subM.Add('g', "genitive");
            subM.Add('d', "dative");
            subM.Add('a', "accusative");
            subM.Add('v', "vocative");
            subM.Add('l', "locative");
            subM.Add('i', "instrumental");
            catM.SubCategories.Add(subM);

            // DecodeMSD prints these descriptions under the name Definiteness; for example, 'd'
            // prints 'Definiteness: d - digit'.
            subM = new MSDSubCategory("Definiteness");
            subM.Add('d', "digit");
            subM.Add('r', "roman");
            subM.Add('l', "letter");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Clitic");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Class");
            catM.SubCategories.Add(subM);

            subM = new MSDSubCategory("Animate");
            subM.Add('n', "no");
            subM.Add('y', "yes");
            catM.SubCategories.Add(subM);


            MSDCategory catI = new MSDCategory("Interjection");
            categories.Add('I', catI);

            // Type is kept with no codes so that Formation stays at position 2.
            MSDSubCategory subI = new MSDSubCategory("Type");
            catI.SubCategories.Add(subI);

            subI = new MSDSubCategory("Formation");
            subI.Add('s', "simple");
            subI.Add('c', "compound");
            catI.SubCategories.Add(subI);


            // Residual has no slots. Because StopwordMSD in ILemmatization is "X", a stopword's
            // tag decodes as just the MSD line and 'Residual (X)'.
            MSDCategory catX = new MSDCategory("Residual");
            categories.Add('X', catX);


            MSDCategory catY = new MSDCategory("Abbreviation");
            categories.Add('Y', catY);

            // Abbreviation Case is index 3, as for nouns, and GetCase reads it from tag character
            // 4.
            MSDSubCategory subY = new MSDSubCategory("Syntactic_Type");
            subY.Add('n', "nominal");
            subY.Add('r', "adverbial");
            catY.SubCategories.Add(subY);

            subY = new MSDSubCategory("Gender");
            subY.Add('m', "masculine");
            subY.Add('f', "feminine");
            subY.Add('n', "neuter");
            catY.SubCategories.Add(subY);

            subY = new MSDSubCategory("Number");
            subY.Add('s', "singular");
            subY.Add('p', "plural");
            catY.SubCategories.Add(subY);

            subY = new MSDSubCategory("Case");
            subY.Add('n', "nominative");
            subY.Add('g', "genitive");
            subY.Add('d', "dative");
            subY.Add('a', "accusative");
            subY.Add('l', "locative");
            subY.Add('i', "instrumental");
            catY.SubCategories.Add(subY);


            MSDCategory catQ = new MSDCategory("Particle");
            categories.Add('Q', catQ);

            // Particle has a single Type slot; for example, 'Qz' decodes as negative.
            MSDSubCategory subQ = new MSDSubCategory("Type");
            subQ.Add('z', "negative");
            subQ.Add('q', "interrogative");
            subQ.Add('o', "modal");
            subQ.Add('r', "affirmative");
            catQ.SubCategories.Add(subQ);
        }

        public static string DecodeMSD(string msd)
        {
            // Null, empty or an unlisted first letter return 'Unknown'; for example, NotfoundMSD
            // 'F' from ILemmatization decodes this way.
            if (string.IsNullOrEmpty(msd) || !categories.ContainsKey(msd[0]))
            {
                return "Unknown";
            }

            StringBuilder sb = new StringBuilder();
            MSDCategory cat = categories[msd[0]];

            // Output lines end with CRLF. For example, 'Ncmsn' yields 'MSD: Ncmsn', 'Noun (N)',
            // 'Type: c - common', 'Gender: m - masculine', 'Number: s - singular' and 'Case: n -
            // nominative'.
            sb.AppendFormat("MSD: {0}\r\n", msd);
            sb.AppendFormat("{0} ({1})\r\n", cat.Name, msd[0]);

            // Categories without slots (D, T and X) stop after the two header lines.
            if (cat.SubCategories.Count == 0)
            {
                return sb.ToString();
            }

            // Starts at 1 because character 0 is the category letter; characters past the last
            // slot produce no line.
            for (int i = 1; i < msd.Length; i++)
            {
                if (i - 1 < cat.SubCategories.Count && cat.SubCategories[i - 1] != null)
                {
                    MSDSubCategory subCat = cat.SubCategories[i - 1];

                    // '-' marks an unspecified slot and produces no line, so 'Nc-sn' omits Gender.
                    if (msd[i] != MsdAnyValue)
                    {
                        // A code missing from the slot's Values, including any code in an empty
                        // slot, prints 'unknown value' rather than failing.
                        sb.AppendFormat("{0}: {1} - {2}\r\n",
                            subCat.Name, msd[i],
                            subCat.Values.ContainsKey(msd[i]) ? subCat.Values[msd[i]] : "unknown value");
                    }
                }
            }

            return sb.ToString();
        }

        public static List<string> DecodeMSDs(List<string> msds)
        {
            // Decodes each tag in order; a null list throws from LINQ's Select.
            return msds.Select(x => DecodeMSD(x)).ToList();
        }

        /// <summary>
        /// Returns null when the tag is null, too short, of a category that has no case, or holds
        /// no listed case in its case slot, such as the '-' placeholder. Nouns, numerals and
        /// abbreviations read the case from character 4, and pronouns and adjectives from
        /// character 5.
        /// </summary>
        public static string GetCase(string msd)
        {
            // Stays null unless one of the TryGetValue calls below finds the case code.
            string rez = null;
            if (msd == null)
            {
                return rez;
            }
            // Five characters is the minimum for character 4 to exist; for example, 'Ncmsg' gives
            // 'genitive'.
            if (msd.Length >= 5)
            {
                if (msd[0] == 'N' || msd[0] == 'M' || msd[0] == 'Y')
                {
                    // N = Noun, M = Numeral, Y = Abbreviation
                    categories[msd[0]].SubCategories[3].Values.TryGetValue(msd[4], out rez);
                }
            }
            // Pronouns and adjectives need six characters, so a five-character 'A' or 'P' tag
            // skips both branches and returns null.
            if (msd.Length >= 6)
            {
                if (msd[0] == 'P' || msd[0] == 'A')
                {
                    // P = PRONOUN, A = Adjective
                    categories[msd[0]].SubCategories[4].Values.TryGetValue(msd[5], out rez);
                }
            }

            return rez;
        }

        /// <summary>
        /// Determines whether or not the word tagged with this MSD is in nominative.
        /// </summary>
        /// <param name="msd">Msd string to determine.</param>
        /// <returns>True if the word pointed to by the msd is nominative.</returns>
        public static bool IsNominative(string msd)
        {
            // Uses the same positions as GetCase but compares against 'n' directly instead of
            // using the table, so a tag like 'Ncmsv' returns false.
            if (msd == null)
            {
                return false;
            }
            if (msd.Length >= 5)
            {
                if (msd[0] == 'N' || msd[0] == 'M' || msd[0] == 'Y')
                {
                    // N = Noun, M = Numeral, Y = Abbreviation
                    return msd[4] == 'n';
                }
            }
            // For example, 'Afpmsn' returns true from character 5; any other category, or a tag
            // that is too short, falls through to false.
            if (msd.Length >= 6)
            {
                if (msd[0] == 'P' || msd[0] == 'A')
                {
                    // P = PRONOUN, A = Adjective
                    return msd[5] == 'n';
                }
            }

            return false;
        }
    }
}
