/*
 * Records fluid intake and output entries for one day, with optional bladder irrigation columns,
 * in a single XML file shared by every day. It shows them in a repeater that ends with one blank
 * row for a new entry. Page_Load fixes the day and the bladder flag once, then reuses
 * SaveButton_Click as the loader. Each click validates the posted rows, inserts or replaces the
 * day's stored rows depending on hdnPageState, rebinds both repeaters and resets the header date
 * range and the allowed time window. LoadPreviousData runs last and sets hdnPageState to E when
 * the day has stored rows, else I, which picks insert or update on the next postback.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class NS_IntakeOutputEntry : Page, IRequiresSessionState
{
	/// <summary>
	/// Hides cancelled rows and shows the bladder cells only when hidShowBladderIrrgn is exactly
	/// "Y"; any other value, empty included, hides them in item, header and footer alike. Page_Load
	/// sets that flag before the first bind, so binding already sees it.
	/// </summary>
	protected void rptr_InOutEntry_ItemDataBound(object sender, RepeaterItemEventArgs e)
	{
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
		{
			// A hidden row stays in the Items collection; only its rendering is suppressed.
			if (((HtmlInputHidden)e.Item.FindControl("hdnItemCancel")).Value == "C")
			{
				e.Item.Visible = false;
			}
			HtmlTableCell bladderInItemCell = (HtmlTableCell)e.Item.FindControl("tdBladderInItem");
			HtmlTableCell bladderInValueCell = (HtmlTableCell)e.Item.FindControl("tdBladderInVal");
			HtmlTableCell bladderOutItemCell = (HtmlTableCell)e.Item.FindControl("tdBladderOutItem");
			HtmlTableCell bladderOutValueCell = (HtmlTableCell)e.Item.FindControl("tdBladderOutVal");
			// The inline styles right-align the bladder values and indent the item names by 5
			// pixels; they are added only when the cells are shown.
			if (hidShowBladderIrrgn.Value == "Y")
			{
				bladderInItemCell.Visible = true;
				bladderInItemCell.Attributes.Add("style", "padding-left: 5px; text-align: right;");
				bladderInValueCell.Visible = true;
				bladderInValueCell.Attributes.Add("style", "text-align: right");
				bladderOutItemCell.Visible = true;
				bladderOutValueCell.Visible = true;
				bladderOutItemCell.Attributes.Add("style", "padding-left: 5px; text-align: right;");
				bladderOutValueCell.Attributes.Add("style", "text-align: right");
			}
			else
			{
				bladderInItemCell.Visible = false;
				bladderInValueCell.Visible = false;
				bladderOutItemCell.Visible = false;
				bladderOutValueCell.Visible = false;
			}
		}
		if (e.Item.ItemType == ListItemType.Header)
		{
			HtmlTableCell bladderInHeader = (HtmlTableCell)e.Item.FindControl("thBladderIn");
			HtmlTableCell bladderOutHeader = (HtmlTableCell)e.Item.FindControl("thBladderOut");
			HtmlTableCell bladderInItemHeader = (HtmlTableCell)e.Item.FindControl("thrtBladderInItem");
			HtmlTableCell bladderOutItemHeader = (HtmlTableCell)e.Item.FindControl("thrtBladderOutItem");
			HtmlTableCell bladderIrrigationItemInHeader = (HtmlTableCell)e.Item.FindControl("hdrBladderirrItemIn");
			HtmlTableCell bladderMlInHeader = (HtmlTableCell)e.Item.FindControl("hdrBladdermlIn");
			HtmlTableCell bladderItemOutHeader = (HtmlTableCell)e.Item.FindControl("hdrBladderItemOut");
			HtmlTableCell bladderMlOutHeader = (HtmlTableCell)e.Item.FindControl("hdrBladdermlOut");
			HtmlTableCell intakeCaptionHeader = (HtmlTableCell)e.Item.FindControl("thCapIntake");
			HtmlTableCell outputCaptionHeader = (HtmlTableCell)e.Item.FindControl("thCapOutput");
			// The column spans must match the visible cells: 11 intake and 11 output with the
			// bladder columns, 9 and 9 without them.
			if (hidShowBladderIrrgn.Value == "Y")
			{
				bladderInHeader.Visible = true;
				bladderInHeader.ColSpan = 2;
				bladderOutHeader.Visible = true;
				bladderOutHeader.ColSpan = 2;
				bladderInItemHeader.Visible = true;
				bladderOutItemHeader.Visible = true;
				bladderIrrigationItemInHeader.Visible = true;
				bladderMlInHeader.Visible = true;
				bladderItemOutHeader.Visible = true;
				bladderMlOutHeader.Visible = true;
				intakeCaptionHeader.ColSpan = 11;
				outputCaptionHeader.ColSpan = 11;
			}
			else
			{
				bladderInHeader.Visible = false;
				bladderOutHeader.Visible = false;
				bladderInItemHeader.Visible = false;
				bladderOutItemHeader.Visible = false;
				bladderIrrigationItemInHeader.Visible = false;
				bladderMlInHeader.Visible = false;
				bladderItemOutHeader.Visible = false;
				bladderMlOutHeader.Visible = false;
				intakeCaptionHeader.ColSpan = 9;
				outputCaptionHeader.ColSpan = 9;
			}
		}
		if (e.Item.ItemType == ListItemType.Footer)
		{
			HtmlTableCell footerBladderItemCell = (HtmlTableCell)e.Item.FindControl("thFooterBladderItem");
			HtmlTableCell footerBladderValueCell = (HtmlTableCell)e.Item.FindControl("thFooterBladderVal");
			HtmlTableCell footerBladderItemOutCell = (HtmlTableCell)e.Item.FindControl("thFooterBladderItemOut");
			HtmlTableCell footerBladderValueOutCell = (HtmlTableCell)e.Item.FindControl("thFooterBladderValOut");
			if (hidShowBladderIrrgn.Value == "Y")
			{
				footerBladderValueCell.Visible = true;
				footerBladderItemCell.Visible = true;
				footerBladderItemOutCell.Visible = true;
				footerBladderValueOutCell.Visible = true;
			}
			else
			{
				footerBladderItemCell.Visible = false;
				footerBladderValueCell.Visible = false;
				footerBladderItemOutCell.Visible = false;
				footerBladderValueOutCell.Visible = false;
			}
		}
	}

	protected void SaveButton_Click(object sender, EventArgs e)
	{
		DateTime dt = default(DateTime);
		GenFunction genFunction = new GenFunction();
		// A failed validation skips storing, rebinding and the date setup, but the client scripts
		// at the end still run.
		if (validatePage())
		{
			string message = "";
			// "I" inserts and "E" replaces the day's rows; any other value stores nothing but
			// still rebinds.
			if (hdnPageState.Value == "I")
			{
				// SaveData returns false when no row has a value, because nothing is written then.
				if (SaveData(ref message))
				{
					btSave.Enabled = true;
					genFunction.RunScript(this, "ShowError('Info','Data Saved')", false);
					btnPreview.Disabled = false;
					if (rptr_InOutEntry.Items.Count > 0)
					{
						// LoadPreviousData at the end resets hdnPageState from the store, so its
						// value is the one that holds for the next postback.
						hdnPageState.Value = "E";
					}
				}
				else
				{
					genFunction.RunScript(this, "ShowError('Warning','Error, cannot Save')", false);
				}
			}
			else if (hdnPageState.Value == "E")
			{
				if (UpdateData(ref message))
				{
					genFunction.RunScript(this, "ShowError('Info','Data Updated')", false);
					btnPreview.Disabled = false;
				}
				else if (message == "")
				{
					genFunction.RunScript(this, "ShowError('Warning','Error, Cannot Update')", false);
				}
			}
			ClientSideJavaScriptExecute();
			// Binding has to come before the header lookups below, since the header controls exist
			// only once both repeaters are bound.
			InitializeHistoryRepeater();
			if (hidSelDate.Value != "")
			{
				genFunction.ConvertToDate(hidSelDate.Value, ref dt, "dd/MM/yyyy");
				Control entryHeader = rptr_InOutEntry.Controls[0].Controls[0];
				HtmlInputText entryDateText = (HtmlInputText)entryHeader.FindControl("hddr_txtDate");
				// Both headers show the selected day and the next one joined by a dash, each as
				// dd/MM/yyyy.
				entryDateText.Value = hidSelDate.Value + "-" + dt.AddDays(1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
				Control headHeader = RptHead.Controls[0].Controls[0];
				HtmlInputText headDateText = (HtmlInputText)headHeader.FindControl("hddr_txtDate");
				headDateText.Value = hidSelDate.Value + "-" + dt.AddDays(1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
				// Uses MM/dd/yyyy hh:mm tt, the format validatePage parses; for day D, min is D at
				// 06:00 AM and max is D+1 at 06:00 AM, both inclusive.
				hdnminDate.Value = dt.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " 06:00 AM";
				hdnmaxDate.Value = dt.AddDays(1).Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " 06:00 AM";
			}
			LoadPreviousData();
		}
		genFunction.RunScript(this, "SetTimePicker();", true);
		genFunction.RunScript(this, "setMaxTime();", true);
		genFunction.RunScript(this, "Initializedatepicker();", true);
		genFunction.RunScript(this, "DivlistHeight();", false);
	}

	// One store column for each input of an entry row, named by its id; hdnItemCancel, which is no
	// value of its own, stays last.
	static readonly string[] Fields = { "txtTime", "txtInItem", "txtInMl", "txtBladderInItem", "txtBladderInMl", "txtOutItem", "txtOutMl", "txtBladderOutItem", "txtBladderOutMl", "hdnItemCancel" };

	/// <summary>
	/// On the first request takes the day (SelDate, dd/MM/yyyy; else the 6 AM to 6 AM day that
	/// holds now) and BladderIrrgn from the query string, then loads the page data.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			DateTime dt = default(DateTime);
			if (!new GenFunction().ConvertToDate(Request.QueryString["SelDate"] ?? "", ref dt, "dd/MM/yyyy"))
			{
				// Shifting back six hours keeps early-morning times on the previous day: at 03:00
				// on day D this gives 21:00 on D-1, so D-1 is chosen; at 07:00 it gives D.
				dt = DateTime.Now.AddHours(-6).Date;
			}
			hidSelDate.Value = dt.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
			hidShowBladderIrrgn.Value = Request.QueryString["BladderIrrgn"] ?? "";
			// On this first request the repeater has no posted items, so validation passes and the
			// handler binds and sets up the day.
			SaveButton_Click(sender, e);
		}
	}

	string StorePath
	{
		// Every day's entries share this one file; each row carries its day in the Day column.
		get { return Server.MapPath("~/App_Data/IntakeOutput.xml"); }
	}

	DataTable LoadStore()
	{
		DataTable table = new DataTable("Entry");
		// An existing file brings its own columns through the schema WriteStore writes; only a
		// missing file gets Day plus one column per Fields entry.
		if (File.Exists(StorePath))
		{
			table.ReadXml(StorePath);
			return table;
		}
		table.Columns.Add("Day");
		foreach (string field in Fields)
		{
			table.Columns.Add(field);
		}
		return table;
	}

	/// <summary>
	/// Rewrites the whole file from the table; any exception becomes false, so the caller shows its
	/// warning instead of failing the request.
	/// </summary>
	bool WriteStore(DataTable table)
	{
		try
		{
			table.WriteXml(StorePath, XmlWriteMode.WriteSchema);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	DataTable DayEntries(DataTable table)
	{
		// Clone copies only the columns; rows match on an exact string compare with the dd/MM/yyyy
		// day.
		DataTable day = table.Clone();
		foreach (DataRow row in table.Rows)
		{
			if ((string)row["Day"] == hidSelDate.Value)
			{
				day.ImportRow(row);
			}
		}
		return day;
	}

	static string Field(RepeaterItem item, string id)
	{
		return ((HtmlInputControl)item.FindControl(id)).Value;
	}

	static bool HasValue(RepeaterItem item)
	{
		// Stops one short of the end, so a row holding only the cancel flag "C" counts as empty.
		for (int i = 0; i < Fields.Length - 1; i++)
		{
			if (Field(item, Fields[i]) != "")
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Binds the selected day's entries, cancelled ones too, and one empty row for a new entry.
	/// </summary>
	void InitializeHistoryRepeater()
	{
		DataTable day = DayEntries(LoadStore());
		// The added row has every column null and renders as the blank line for a new entry.
		day.Rows.Add(day.NewRow());
		rptr_InOutEntry.DataSource = day;
		rptr_InOutEntry.DataBind();
		// An empty source still makes RptHead create its header, which SaveButton_Click reads
		// after binding.
		RptHead.DataSource = new object[0];
		RptHead.DataBind();
	}

	void LoadPreviousData()
	{
		bool stored = DayEntries(LoadStore()).Rows.Count > 0;
		hdnPageState.Value = stored ? "E" : "I";
		btnPreview.Disabled = !stored;
	}

	/// <summary>
	/// Every row with a value needs a time within hdnminDate to hdnmaxDate and whole numbers of
	/// ml; empty rows are skipped.
	/// </summary>
	bool validatePage()
	{
		GenFunction genFunction = new GenFunction();
		DateTime min = default(DateTime), max = default(DateTime), time = default(DateTime);
		genFunction.ConvertToDate(hdnminDate.Value, ref min, "MM/dd/yyyy hh:mm tt");
		genFunction.ConvertToDate(hdnmaxDate.Value, ref max, "MM/dd/yyyy hh:mm tt");
		foreach (RepeaterItem item in rptr_InOutEntry.Items)
		{
			if (!HasValue(item))
			{
				continue;
			}
			// txtTime is parsed as yyyy-MM-ddTHH:mm; with a window from D 06:00 to D+1 06:00,
			// 05:59 on D fails and 06:00 on D+1 passes.
			if (!genFunction.ConvertToDate(Field(item, "txtTime"), ref time, "yyyy-MM-ddTHH:mm") || time < min || time > max)
			{
				genFunction.RunScript(this, "ShowError('Warning','Each entry needs a time within this day')", false);
				return false;
			}
			foreach (string field in Fields)
			{
				// Four fields end in Ml; the pattern also matches an empty string, so "" and "250"
				// pass while "2.5" and "-5" fail.
				if (field.EndsWith("Ml") && !Regex.IsMatch(Field(item, field), "^[0-9]*$"))
				{
					genFunction.RunScript(this, "ShowError('Warning','ml must be a whole number')", false);
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Adds the rows that have a value to table for the selected day and counts them.
	/// </summary>
	int AddEntries(DataTable table)
	{
		int added = 0;
		foreach (RepeaterItem item in rptr_InOutEntry.Items)
		{
			if (HasValue(item))
			{
				DataRow row = table.NewRow();
				row["Day"] = hidSelDate.Value;
				foreach (string field in Fields)
				{
					// Every field is copied, hdnItemCancel included, so a cancel mark is stored
					// with its row.
					row[field] = Field(item, field);
				}
				table.Rows.Add(row);
				added++;
			}
		}
		return added;
	}

	bool SaveData(ref string message)
	{
		DataTable table = LoadStore();
		// The && skips writing the file when no row was added.
		return AddEntries(table) > 0 && WriteStore(table);
	}

	/// <summary>
	/// Replaces the selected day's stored entries by the rows that have a value.
	/// </summary>
	bool UpdateData(ref string message)
	{
		DataTable table = LoadStore();
		// Walks backwards so RemoveAt does not shift rows that have not been checked yet.
		for (int i = table.Rows.Count - 1; i >= 0; i--)
		{
			if ((string)table.Rows[i]["Day"] == hidSelDate.Value)
			{
				table.Rows.RemoveAt(i);
			}
		}
		// The count is ignored here: when no row has a value, the day's rows are removed and the
		// file is still written.
		AddEntries(table);
		return WriteStore(table);
	}

	void ClientSideJavaScriptExecute()
	{
		// Makes the preview button print the page in the browser.
		btnPreview.Attributes["onclick"] = "window.print();";
	}
}
