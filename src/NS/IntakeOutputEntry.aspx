<%@ Page Language="C#" CodeFile="IntakeOutputEntry.aspx.cs" Inherits="NS_IntakeOutputEntry" %>
<!DOCTYPE html>
<html>
<head><title>Intake / Output</title>
<script>
function ShowError(kind, text) { alert(kind + ': ' + text); }
function timeBoxes() { return document.querySelectorAll('input[id*=txtTime]'); }
function SetTimePicker() { timeBoxes().forEach(function (box) { box.type = 'datetime-local'; }); }
// From MM/dd/yyyy hh:mm AM/PM, as hdnminDate and hdnmaxDate hold it, to a picker's yyyy-MM-ddTHH:mm.
function pickerTime(id) {
	var m = document.getElementById(id).value.match(/(..)\/(..)\/(....) (..):(..) (.M)/);
	return m[3] + '-' + m[1] + '-' + m[2] + 'T' + ('0' + (m[4] % 12 + (m[6] == 'PM' ? 12 : 0))).slice(-2) + ':' + m[5];
}
function setMaxTime() { timeBoxes().forEach(function (box) { box.min = pickerTime('hdnminDate'); box.max = pickerTime('hdnmaxDate'); }); }
function Initializedatepicker() {
	var picker = document.createElement('input');
	picker.type = 'date';
	picker.value = document.getElementById('hidSelDate').value.split('/').reverse().join('-');
	picker.onchange = function () {
		location.search = 'SelDate=' + picker.value.split('-').reverse().join('/') + '&BladderIrrgn=' + document.getElementById('hidShowBladderIrrgn').value;
	};
	document.getElementById('RptHead_ctl00_hddr_txtDate').after(picker);
}
function DivlistHeight() { var list = document.getElementById('divList'); list.style.height = innerHeight - list.getBoundingClientRect().top - 40 + 'px'; }
</script>
</head>
<body>
<form runat="server">
<input type="hidden" id="hidShowBladderIrrgn" runat="server" />
<input type="hidden" id="hdnPageState" runat="server" />
<input type="hidden" id="hidSelDate" runat="server" />
<input type="hidden" id="hdnminDate" runat="server" />
<input type="hidden" id="hdnmaxDate" runat="server" />
<asp:Repeater ID="RptHead" runat="server"><HeaderTemplate><h3>Intake / Output <input type="text" id="hddr_txtDate" runat="server" readonly="readonly" /></h3></HeaderTemplate></asp:Repeater>
<div id="divList" style="overflow: auto">
<asp:Repeater ID="rptr_InOutEntry" runat="server" OnItemDataBound="rptr_InOutEntry_ItemDataBound">
<HeaderTemplate><table border="1">
<caption><input type="text" id="hddr_txtDate" runat="server" readonly="readonly" /></caption>
<tr><th rowspan="4">Time</th><th id="thCapIntake" runat="server">Intake</th><th id="thCapOutput" runat="server">Output</th><th rowspan="4"></th></tr>
<tr><th colspan="2" rowspan="2">Oral / IV</th><th id="thBladderIn" runat="server">Bladder irrigation</th><th colspan="2" rowspan="2">Urine / drain</th><th id="thBladderOut" runat="server">Bladder irrigation</th></tr>
<tr><th id="thrtBladderInItem" runat="server" colspan="2">Instilled</th><th id="thrtBladderOutItem" runat="server" colspan="2">Returned</th></tr>
<tr><th>Item</th><th>ml</th><th id="hdrBladderirrItemIn" runat="server">Item</th><th id="hdrBladdermlIn" runat="server">ml</th><th>Item</th><th>ml</th><th id="hdrBladderItemOut" runat="server">Item</th><th id="hdrBladdermlOut" runat="server">ml</th></tr>
</HeaderTemplate>
<ItemTemplate><tr>
<td><input type="text" id="txtTime" runat="server" value='<%# Eval("txtTime") %>' /></td>
<td><input type="text" id="txtInItem" runat="server" value='<%# Eval("txtInItem") %>' /></td>
<td><input type="text" id="txtInMl" runat="server" value='<%# Eval("txtInMl") %>' /></td>
<td id="tdBladderInItem" runat="server"><input type="text" id="txtBladderInItem" runat="server" value='<%# Eval("txtBladderInItem") %>' /></td>
<td id="tdBladderInVal" runat="server"><input type="text" id="txtBladderInMl" runat="server" value='<%# Eval("txtBladderInMl") %>' /></td>
<td><input type="text" id="txtOutItem" runat="server" value='<%# Eval("txtOutItem") %>' /></td>
<td><input type="text" id="txtOutMl" runat="server" value='<%# Eval("txtOutMl") %>' /></td>
<td id="tdBladderOutItem" runat="server"><input type="text" id="txtBladderOutItem" runat="server" value='<%# Eval("txtBladderOutItem") %>' /></td>
<td id="tdBladderOutVal" runat="server"><input type="text" id="txtBladderOutMl" runat="server" value='<%# Eval("txtBladderOutMl") %>' /></td>
<td><input type="hidden" id="hdnItemCancel" runat="server" value='<%# Eval("hdnItemCancel") %>' /><input type="button" value="Cancel" onclick="previousElementSibling.value = 'C'" /></td>
</tr></ItemTemplate>
<FooterTemplate><tr><th>Time</th><th>Item</th><th>ml</th><th id="thFooterBladderItem" runat="server">Item</th><th id="thFooterBladderVal" runat="server">ml</th><th>Item</th><th>ml</th><th id="thFooterBladderItemOut" runat="server">Item</th><th id="thFooterBladderValOut" runat="server">ml</th><th></th></tr></table></FooterTemplate>
</asp:Repeater>
</div>
<asp:Button ID="btSave" runat="server" Text="Save" OnClick="SaveButton_Click" />
<input type="button" id="btnPreview" runat="server" value="Preview" disabled="disabled" />
</form>
</body>
</html>
