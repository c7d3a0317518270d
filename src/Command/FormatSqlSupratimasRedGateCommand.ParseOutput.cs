using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace AltaRix.Supratimas.Vsix.Command
{
	sealed partial class FormatSqlSupratimasRedGateCommand
	{
		/// <summary>
		/// Turns the JSONP reply <c>callback({Html:"…",Errors:[…],PlainText:"…"})</c> into JSON and
		/// returns its PlainText; a reply that carries errors throws.
		/// </summary>
		protected override string ParseOutput(string output)
		{
			// The callback prefix and the closing parenthesis are dropped, the three labels quoted.
			var json = transformRegex.Replace(output, m => m.Value.EndsWith(":") ? $"\"{m.Value.TrimEnd(':')}\":" : String.Empty);
			var serializer = new JavaScriptSerializer();
			var reply = serializer.Deserialize<Dictionary<string, object>>(json);
			if (reply["Errors"] is ICollection errors && errors.Count > 0)
				throw new FormatException(serializer.Serialize(errors));
			return (string)reply["PlainText"];
		}
	}
}
