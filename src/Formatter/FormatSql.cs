/*
 * Formatter that returns the text unchanged.
 */
namespace AltaRix.Supratimas.Vsix.Formatter
{
	class FormatSql : IFormatSql
	{

		public string Format(string text)
		{
			return text;

		}
	}
}
