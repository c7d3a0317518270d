using System;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace AltaRix.Supratimas.Vsix.Command
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class FormatSqlSupratimasDevartCommand : FormatSqlSupratimasCommand, Formatter.IFormatSql
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormatSqlSupratimasDevartCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandId">Command ID.</param>
        private FormatSqlSupratimasDevartCommand(SupratimasPackage package, int commandId)
            :base(package, commandId)
        {
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static FormatSqlSupratimasCommand Initialize(SupratimasPackage package)
        {
            // 4193 must equal the ID declared for this command in the command table file. If the
            // two differ, the menu item is never bound to this handler.
            return new FormatSqlSupratimasDevartCommand(package, 4193);
        }

        public override string Format(string text)
        {
            // The selected text is sent to the remote formatting service, so formatting needs
            // network access and the SQL leaves the machine. The first two arguments give the same
            // address, once as a string and once as a Uri.
            return FormatRemotely(
                "https://sql-format.com", 
                new Uri("https://sql-format.com"), 
                "text", 
                text,
                "https://www.devart.com/dbforge/sql/sqlcomplete/");
        }

        /// <summary>
        /// The reply body is the formatted SQL.
        /// </summary>
        protected override string ParseOutput(string output)
        {
            return output;
        }

    }
}
