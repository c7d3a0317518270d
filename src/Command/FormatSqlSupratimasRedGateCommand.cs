/*
 * Registers command ID 4192 as a formatter that sends the document to an online SQL formatting
 * service and opens a promo page after the first use.
 */
using System;
using System.Text.RegularExpressions;
using AltaRix.Supratimas.Vsix.Formatter;

namespace AltaRix.Supratimas.Vsix.Command
{
	sealed partial class FormatSqlSupratimasRedGateCommand : FormatSqlSupratimasCommand, IFormatSql
	{

		private FormatSqlSupratimasRedGateCommand(SupratimasPackage package, int commandId) : base(package, commandId)
        {

        }

        public static FormatSqlSupratimasCommand Initialize(SupratimasPackage package)
		{
			return new FormatSqlSupratimasRedGateCommand(package, 4192);
		}
        /// <summary>
        /// Matches a leading jQuery callback name with its parenthesis, the Html:, Errors: and
        /// PlainText: labels, and a closing parenthesis at the end.
        /// </summary>
        private readonly Regex transformRegex = new Regex("(^jQuery[\\d_]*\\()|(Html:)|(Errors:)|(PlainText:)|(\\)$)");

        public override string Format(string text)
        {
            return  FormatRemotely("https://format-sql.com", new Uri($"https://format-sql.com/Embed?callback=jQuery151{DateTime.Now.Ticks}_1499700472938"), "sql", text, "http://www.red-gate.com/products/sql-development/sql-prompt/?utm_source=FormatSQL&utm_medium=inproduct&utm_campaign=sqlprompt&utm_content=format-sql-trial&utm_term=promptlogo");
        }
    }
}
