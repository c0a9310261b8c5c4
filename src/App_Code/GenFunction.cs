using System;
using System.Globalization;
using System.Web.UI;

public class GenFunction
{
	/// <summary>
	/// Runs script in the browser: once the window has loaded when onLoad is true, else where the
	/// form ends.
	/// </summary>
	public void RunScript(Page page, string script, bool onLoad)
	{
		if (onLoad)
		{
			script = "window.addEventListener('load', function () { " + script + " })";
		}
		page.ClientScript.RegisterStartupScript(page.GetType(), script, script + ";\n", true);
	}

	/// <summary>
	/// Parses text in exactly format; false, and date unset, when it doesn't fit.
	/// </summary>
	public bool ConvertToDate(string text, ref DateTime date, string format)
	{
		DateTime parsed;
		if (!DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
		{
			return false;
		}
		date = parsed;
		return true;
	}
}
