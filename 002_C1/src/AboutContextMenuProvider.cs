using System;
using System.Windows.Forms;
using Microsoft.Windows.Design.Interaction;
using C1.Util.Licensing;

/// <summary>
/// Context menu provider for controls.
/// Adds "About..." menu item to design context menu for C1 controls.
/// </summary>
internal class AboutContextMenuProvider : PrimarySelectionContextMenuProvider
{
	
	public AboutContextMenuProvider()
	{
		var action = new MenuAction("About");
		action.Execute += this.ShowAboutBox;
		Items.Add(action);
		// The caption is recomputed on each status update, so it always names the current primary
		// selection's type, e.g. "About C1NumericBox...".
		this.UpdateItemStatus += (s, e) => action.DisplayName = String.Format("About {0}...", e.Selection.PrimarySelection.ItemType.Name);
		
	}

	private void ShowAboutBox(object sender, MenuActionEventArgs e)
	{
		if (e.Selection != null && e.Selection.PrimarySelection != null)
		{
			ProviderInfo.ShowAboutBox(e.Selection.PrimarySelection.GetCurrentValue());
		}
	}

}
