#region

using System;

#endregion

namespace HttpUpdate.ManualUpdate
{
    /// <summary>
    ///     This class define all common string.
    /// </summary>
    public static class CommonString
    {
        /// <summary>
        ///     Dot sign.
        /// </summary>
        public const String DotSign = ".";

        /// <summary>
        ///     Comma sign.
        /// </summary>
        public const String CommaSign = ",";

        /// <summary>
        ///     Comma sign char.
        /// </summary>
        public const Char CommaSignChar = ',';

        /// <summary>
        ///     Semicolon sign.
        /// </summary>
        public const String SemicolonSign = ";";

        /// <summary>
        ///     Semicolon sign char.
        /// </summary>
        public const Char SemicolonSignChar = ';';

        /// <summary>
        ///     Path Separator.
        /// </summary>
        public const String PathSeparator = @"\";

        /// <summary>
        ///     Slash.
        /// </summary>
        public const String SlashSign = "/";

        /// <summary>
        ///     Reverse Solidus.
        /// </summary>
        public const String BackSlash = @"\";

        /// <summary>
        ///     Hyphen-Minus.
        /// </summary>
        public const String HyphenMinus = "-";

        /// <summary>
        ///     New line.
        /// </summary>
        public const String NewLine = "\r\n";

        /// <summary>
        ///     One space.
        /// </summary>
        public const String OneSpace = " ";

        /// <summary>
        ///     Two space.
        /// </summary>
        public const String TwoSpaces = "  ";

        /// <summary>
        ///     Understrike.
        /// </summary>
        public const String Understrike = "_";

        /// <summary>
        ///     Sharp Sign.
        /// </summary>
        public const String SharpSign = "#";

        /// <summary>
        ///     Vertical Bar.
        /// </summary>
        public const String VerticalBar = "|";

        /// <summary>
        ///     CrilteriaDelimiter.
        /// </summary>
        public const String CrilteriaDelimiter = "\x000B";

        /// <summary>
        ///     One.
        /// </summary>
        public const String One = "1";

        /// <summary>
        ///     English Language.
        /// </summary>
        public const String EnglishLanguage = "en";

        /// <summary>
        ///     Spanish Language.
        /// </summary>
        public const String SpanishLanguage = "es";

        /// <summary>
        ///     French Language
        /// </summary>
        public const String FrenchLanguage = "fr";

        /// <summary>
        ///     Http.
        /// </summary>
        public const String Http = "http";

        /// <summary>
        ///     MailTo.
        /// </summary>
        public const String MailTo = "mailto";

        /// <summary>
        ///     Refresh.
        /// </summary>
        public const String Refresh = "Refresh";

        /// <summary>
        ///     Dummy.
        /// </summary>
        public const String Dummy = "DUMMY";

        /// <summary>
        ///     *model*
        /// </summary>
        public const String MachineModel = "*model*";

        /// <summary>
        ///     Quotation Sign
        /// </summary>
        public const String QuotationSign = "\"";

        /// <summary>
        /// Paired with CloseSign to wrap text in round brackets.
        /// </summary>
        public const String OpenSign = "(";

        public const String CloseSign = ")";

        /// <summary>
        ///     At Sign
        /// </summary>
        public const String AtSign = "@";

        /// <summary>
        ///     Date formate 
        /// </summary>
        public const String DateFormate = "dd/MM/yyyy";

        /// <summary>
        ///     Acronym Ect
        /// </summary>
        public const String Ect = @"...";

        /// <summary>
        /// Compared as text, so "6.2" matches only that exact string, not "6.20" or "6.2.9200".
        /// </summary>
        public const String OSVersion = @"6.2";

        /// <summary>
        /// Includes the leading dot, so append it straight to a file name without DotSign.
        /// </summary>
        public const String FileType = ".xml";

        /// <summary>
        /// VAIO user guide path
        /// </summary>
        public const String VAIOUserGuide = "VAIO User Guide";

        /// <summary>
        /// Documentation folder path
        /// </summary>
        public const String DocumentationPath = @"Documentation\";

        /// <summary>
        /// VAIO user guide folder path
        /// </summary>
        public const String RightManualPath = @"VAIO User Guide\";

        /// <summary>
        /// VAIO user guide version path
        /// </summary>
        public const String RightVersionFile = @"\version.txt";

        /// <summary>
        /// VAIO care user guide ZipHelper
        /// </summary>
        public const String ZipHelper = @"ZipHelper.exe";

        /// <summary>
        /// Value differs from VAIOUserGuide; keep them separate when building names or paths.
        /// </summary>
        public const String ManualModelName = @"VAIOCareMetro";

        /// <summary>
        /// Ends with a backslash so a file name can be appended directly; DocumentationPath,
        /// RightManualPath and ContactFolderPath follow the same rule.
        /// </summary>
        public const String ContactXmlPath = @"langregion\";

        /// <summary>
        /// Joining these relative folder constants needs no extra PathSeparator, since each already
        /// ends in one.
        /// </summary>
        public const String ContactFolderPath = @"Contact\";

    }
}
