/*
 * Contract for turning SQL text into its formatted form.
 */
namespace AltaRix.Supratimas.Vsix.Formatter
{
	interface IFormatSql
	{
		string Format(string text);
	}
}
