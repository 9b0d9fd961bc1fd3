/*
 * Builds the editing form for an image slider's settings in the SharePoint tool pane and writes
 * the edited values back into the same settings object. CreateChildControls first shows a
 * licensing notice when the licensing check asks for one, then builds one table row per setting
 * through CreatePropPanel and fills each control from the settings. ApplyChanges later reads the
 * same controls back, so it needs CreateChildControls to have run first. Enum settings use
 * FillDropDownListWithEnumValues, whose item values are enum names that Enum.Parse turns back into
 * values on save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using System.Web.UI.WebControls;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using System.Web.UI.Design;
using Dorririo.SharePoint.ImageSliderUP.Resources;

namespace Dorririo.SharePoint.ImageSliderUP.WebPartCode
{
    /// <summary>
    /// Tool pane part that holds a reference to the caller's settings object: it reads it to fill
    /// the form and writes to it on save.
    /// </summary>
    public class SLSliderToolPart : ToolPart
    {
        /// <summary>
        /// Name of the hidden input that carries the list URL box's UniqueID; it is internal so
        /// other code in the assembly can read that name from the posted form.
        /// </summary>
        internal const string listUrlHiddenFieldName = "ListUrlFieldName";
        /// <summary>
        /// Set only by the constructor. Both CreateChildControls and ApplyChanges work on this same
        /// instance.
        /// </summary>
        SLSliderSettings settings;
        protected TextBox tbListUrl;
        protected DropDownList ddlIncludeRule;
        protected TextBox tbWidth;
        protected TextBox tbHeight;
        protected DropDownList ddlEffect;
        protected TextBox tbAnimSpeed;
        protected TextBox tbPauseTime;
        protected CheckBox cbShowNextPrev;
        protected CheckBox cbShowNavigationOnHover;
        protected CheckBox cbEnableKeyboardNavigation;
        protected CheckBox cbShowControlButtons;
        protected CheckBox cbControlButtonsAsLink;
        protected TextBox tbControlLinksCssClass;
        protected DropDownList ddlControlButtonsLocation;
        protected CheckBox cbLinkImageToItem;
        protected RadioButton rbUseImageItemUrl;
        protected RadioButton rbUseImageCustomUrl;
        protected TextBox tbImageCustomUrlTemplate;
        protected CheckBox cbPauseOnHover;
        protected CheckBox cbForceManualTransitions;
        protected CheckBox cbShowCaption;
        protected TextBox tbCaptionTemplate;
        protected DropDownList ddlCaptionOpacity;
        protected TextBox tbCaptionFontColor;
        protected TextBox tbLoadingPictureUrl;
        protected TextBox tbThemeName;

        protected CheckBox cbResizeImages;
        protected DropDownList ddlVerticalAlign;
        protected DropDownList ddlHorizontalAlign;
        protected DropDownList ddlImageFormat;
        protected DropDownList ddlResizeMode;
        protected DropDownList ddlResizeDirection;
        protected TextBox tbBackgroundColor;

        /// <summary>
        /// Each tool part instance gets its own ListItem objects, and AddRange puts these same
        /// objects into the opacity list. The values are invariant decimals from "0" to "0.9"; no
        /// 100% choice exists, so a stored opacity of 1 matches no item.
        /// </summary>
        ListItem[] opacityOptions = new ListItem[]
            { 
                new ListItem("0%", "0"),
                new ListItem("10%", "0.1"),
                new ListItem("20%", "0.2"), 
                new ListItem("30%", "0.3"),
                new ListItem("40%", "0.4"), 
                new ListItem("50%", "0.5"),
                new ListItem("60%", "0.6"), 
                new ListItem("70%", "0.7"),
                new ListItem("80%", "0.8"),
                new ListItem("90%", "0.9")
            };

        /// <summary>
        /// Keeps the reference it is given and does not copy it, so saved edits reach the caller's
        /// object directly.
        /// </summary>
        public SLSliderToolPart(SLSliderSettings settings)
        {
            this.settings = settings;
            this.Title = "ImageSliderUP Settings";
        }

        /// <summary>
        /// The order of calls below is the order of rows on screen. Values are loaded only after
        /// every control exists, because the width and height boxes are created inside
        /// AddWidthHeightControl.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // When the delta is zero or positive no notice is added, and the form follows
            // directly.
            int delta = SLLicensing.LicenseAndWfeDelta();
            if (delta < 0)
            {
                int trialDaysLeft = SLLicensing.TrialDaysLeft();
                // Both notices substitute a number for the %wfecount% placeholder. The expired
                // text uses the negated delta, so a delta of -2 inserts "2". The days-left text
                // inserts the day count instead.
                if (trialDaysLeft < 0)
                {
                    string expredTextMessage = SLStrings.TrialExpiredText.Replace("%wfecount%", (-delta).ToString());
                    Label lbTrialExprired = new Label() { Text = expredTextMessage, CssClass = "ms-ToolPaneError" };
                    Controls.Add(lbTrialExprired);
                }
                else
                {
                    string messageTemplate = SLStrings.TrialDaysLeftText.Replace("%wfecount%", trialDaysLeft.ToString());
                    Label lb = new Label() { Text = messageTemplate, CssClass = "ms-ToolPaneError" };
                    Controls.Add(lb);
                }
            }
            
            // Every property row is appended to this table, which spans the full pane width.
            Table table = new Table();
            table.Width = new Unit(100, UnitType.Percentage);
            Controls.Add(table);

            tbListUrl = new TextBox();
            CreatePropPanel(table, tbListUrl, SLStrings.SettingsListUrlLabel, true, false);

            ddlIncludeRule = new DropDownList();
            FillDropDownListWithEnumValues(settings.IncludeRule, ddlIncludeRule);
            CreatePropPanel(table, ddlIncludeRule, SLStrings.SettingsIncludeRuleLabel, true, true);
            // Added to the tool part's own control list after the table, not inside a row. Its
            // value is the UniqueID, the name under which the list URL box posts its text.
            Controls.Add(new LiteralControl(String.Format("<input type=\"hidden\" name=\"{0}\" value=\"{1}\">", listUrlHiddenFieldName, tbListUrl.UniqueID)));

            cbShowCaption = new CheckBox() { Text = SLStrings.SettingsShowCaptionLabel };
            CreatePropPanel(table, cbShowCaption, "", false, false);

            // Unit is a value type, so each of the two multi-line template boxes gets its own copy
            // of this 90% width. CreatePropPanel then keeps that width instead of applying its
            // 350px default.
            Unit templateInputWidth = new Unit(90, UnitType.Percentage);
            tbCaptionTemplate = new TextBox() { TextMode = TextBoxMode.MultiLine, Rows = 10, Width = templateInputWidth};
            CreatePropPanel(table, tbCaptionTemplate, SLStrings.SettingsCaptionTemplateLabel, true, false);

            ddlCaptionOpacity = new DropDownList();
            ddlCaptionOpacity.Items.AddRange(opacityOptions);
            CreatePropPanel(table, ddlCaptionOpacity, SLStrings.SettingsCaptionOpacityLabel, true, false);

            tbCaptionFontColor = new TextBox();
            CreatePropPanel(table, tbCaptionFontColor, SLStrings.SettingsCaptionFontColorLabel, true, true);

            // Creates tbWidth and tbHeight. Load data and ApplyChanges would fail on null boxes if
            // this call were left out.
            AddWidthHeightControl(table);

            ddlEffect = new DropDownList();
            FillDropDownListWithEnumValues(settings.Effect, ddlEffect);
            CreatePropPanel(table, ddlEffect, SLStrings.SettingsEffectLabel, true, false);

            tbAnimSpeed = new TextBox();
            CreatePropPanel(table, tbAnimSpeed, SLStrings.SettingsAnimSpeedLabel, true, false);

            tbPauseTime = new TextBox();
            CreatePropPanel(table, tbPauseTime, SLStrings.SettingsPauseTimeLabel, true, true);

            cbShowNextPrev = new CheckBox() { Text = SLStrings.SettingsShowNextPrevLabel };
            CreatePropPanel(table, cbShowNextPrev, "", false, false);

            cbShowNavigationOnHover = new CheckBox() { Text = SLStrings.SettingsNavigationOnHoverLabel };
            CreatePropPanel(table, cbShowNavigationOnHover, "", false, false);

            // Visible = false keeps the checkbox out of the rendered output. Its row's head panel
            // and separator are still added.
            cbEnableKeyboardNavigation = new CheckBox() { Visible = false, Text = SLStrings.SettingsEnableKeyboardNavigationLabel };
            CreatePropPanel(table, cbEnableKeyboardNavigation, "", false, true);

            cbShowControlButtons = new CheckBox() { Text = SLStrings.SettingsShowControlButtonsLabel };
            CreatePropPanel(table, cbShowControlButtons, "", false, false);

            ddlControlButtonsLocation = new DropDownList();
            FillDropDownListWithEnumValues(settings.ControlButtonLocation, ddlControlButtonsLocation);
            CreatePropPanel(table, ddlControlButtonsLocation, SLStrings.SettingsControlButtonLocationLabel, true, true);

            // These two controls are created and loaded, and ApplyChanges reads them back, but no
            // CreatePropPanel call places them in the table.
            cbControlButtonsAsLink = new CheckBox() { Text = SLStrings.SettingsShowControlButtonsAsLinkLabel };
            tbControlLinksCssClass = new TextBox();

            cbLinkImageToItem = new CheckBox() { Text = SLStrings.SettingsLinkImageToItemLabel };
            CreatePropPanel(table, cbLinkImageToItem, "", false, false);
            
            // Both radio buttons share the ImageItemUrlSource group, so the browser lets only one
            // of them be checked at a time.
            rbUseImageItemUrl = new RadioButton() { ID = "DorririoUseImageItemUrl", Text = SLStrings.UseImageItemUrl, GroupName = "ImageItemUrlSource" };
            CreatePropPanel(table, rbUseImageItemUrl, "", false, false);

            rbUseImageCustomUrl = new RadioButton() { ID = "DorririoUseImageCustomUrl", Text = SLStrings.UseImageCustomUrl, GroupName = "ImageItemUrlSource" };
            CreatePropPanel(table, rbUseImageCustomUrl, "", false, false);

            tbImageCustomUrlTemplate = new TextBox() { TextMode = TextBoxMode.MultiLine, Rows = 10, Width = templateInputWidth };
            CreatePropPanel(table, tbImageCustomUrlTemplate, SLStrings.ImageCustomUrlTemplate, true, true);

            cbPauseOnHover = new CheckBox() { Text = SLStrings.SettingsPauseOnHoverLabel };
            CreatePropPanel(table, cbPauseOnHover, "", false, false);

            cbForceManualTransitions = new CheckBox() { Text = SLStrings.SettingsForceManualTransitionsLabel };
            CreatePropPanel(table, cbForceManualTransitions, "", false, true);

            // The resize rows that follow use the enum values in ImageParameters to fill their
            // lists and set the preselected item.
            cbResizeImages = new CheckBox() {Text = SLStrings.SettingsResizeImages };
            CreatePropPanel(table, cbResizeImages, "", false, false);

            ddlVerticalAlign = new DropDownList();
            FillDropDownListWithEnumValues(settings.ImageParameters.verticalAlign, ddlVerticalAlign);
            CreatePropPanel(table, ddlVerticalAlign, SLStrings.SettingsResizeVerticalAlign, true, false);

            ddlHorizontalAlign = new DropDownList();
            FillDropDownListWithEnumValues(settings.ImageParameters.horizontalAlign, ddlHorizontalAlign);
            CreatePropPanel(table, ddlHorizontalAlign, SLStrings.SettingsResizeHorizontalAlign, true, false);

            ddlImageFormat = new DropDownList();
            FillDropDownListWithEnumValues(settings.ImageParameters.imageFormat, ddlImageFormat);
            CreatePropPanel(table, ddlImageFormat, SLStrings.SettingsResizeImageFormat, true, false);

            ddlResizeMode = new DropDownList();
            FillDropDownListWithEnumValues(settings.ImageParameters.resizeMode, ddlResizeMode);
            CreatePropPanel(table, ddlResizeMode, SLStrings.SettingsResizeMode, true, false);

            ddlResizeDirection = new DropDownList();
            FillDropDownListWithEnumValues(settings.ImageParameters.resizeDirection, ddlResizeDirection);
            CreatePropPanel(table, ddlResizeDirection, SLStrings.SettingsResizeDirection, true, false);

            tbBackgroundColor = new TextBox();
            CreatePropPanel(table, tbBackgroundColor, SLStrings.SettingsResizeBackgroundColor, true, true);


            tbThemeName = new TextBox();
            CreatePropPanel(table, tbThemeName, SLStrings.SettingsThemeNameLabel, true, false);




            // load data
            tbCaptionTemplate.Text = settings.CaptionTemplate;
            // Runs after every control has been created. Each value read here is written back by
            // ApplyChanges.
            tbListUrl.Text = settings.PicturesListUrl;
            // An int formatted with "{0}" has no group separator, so a width of 600 gives "600",
            // which Int32.Parse in ApplyChanges reads back unchanged.
            tbWidth.Text = String.Format("{0}", settings.Width);
            tbHeight.Text = String.Format("{0}", settings.Height);
            tbAnimSpeed.Text = String.Format("{0}", settings.AnimationSpeed);
            tbPauseTime.Text = String.Format("{0}", settings.PauseTime);
            cbShowNextPrev.Checked = settings.ShowNavButtons;
            cbShowNavigationOnHover.Checked = settings.ShowNavOnHover;
            cbShowControlButtons.Checked = settings.ShowControlButtons;
            cbEnableKeyboardNavigation.Checked = settings.EnableKeyboardNav;

            cbControlButtonsAsLink.Checked = settings.ControlButtonsAsLink;
            tbControlLinksCssClass.Text = settings.ControlButtonsLinkClassName;

            cbShowCaption.Checked = settings.ShowCaption;
            // SelectedValue must match one of the opacityOptions values ("0" to "0.9"), so
            // the opacity is written with '.' and without trailing zeros: 0.50 gives "0.5". A
            // stored opacity outside that set makes the assignment throw.
            ddlCaptionOpacity.SelectedValue = String.Format(CultureInfo.InvariantCulture, "{0:G29}", settings.CaptionOpacity);
            tbCaptionFontColor.Text = settings.CaptionFontColor;

            cbLinkImageToItem.Checked = settings.LinkImageToItem;
            // If the stored source is neither of these two values, both buttons stay unchecked.
            // Saving then stores ImageCustomUrl, because only the item-URL button is tested.
            rbUseImageItemUrl.Checked = settings.ImageUrlSource ==  SLImageUrlSource.ImageItem;
            rbUseImageCustomUrl.Checked = settings.ImageUrlSource == SLImageUrlSource.ImageCustomUrl;
            tbImageCustomUrlTemplate.Text = settings.ImageCustomUrlTemplate;
            cbPauseOnHover.Checked = settings.PauseOnMouseHover;
            cbForceManualTransitions.Checked = settings.ForceManualTransitions;

            cbResizeImages.Checked = settings.ResizeImages;
            // These assignments match the item values that FillDropDownListWithEnumValues made
            // with ToString. A value missing from a list makes the assignment throw.
            ddlVerticalAlign.SelectedValue = settings.ImageParameters.verticalAlign.ToString();
            ddlHorizontalAlign.SelectedValue = settings.ImageParameters.horizontalAlign.ToString();
            ddlImageFormat.SelectedValue = settings.ImageParameters.imageFormat.ToString();
            ddlResizeMode.SelectedValue = settings.ImageParameters.resizeMode.ToString();
            ddlResizeDirection.SelectedValue = settings.ImageParameters.resizeDirection.ToString();
            tbBackgroundColor.Text = settings.BackgroundColor;

            tbThemeName.Text = settings.ThemeName;
        }

        /// <summary>
        /// Reads every control back into the shared settings object. It assumes CreateChildControls
        /// has already built the controls.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();

            // Int32.Parse throws on empty, non-numeric or out-of-range text, such as a blank width
            // box or "12px". The numbers are read before any setting is written, so a failure
            // leaves the shared object as it was.
            int width = Int32.Parse(tbWidth.Text);
            int height = Int32.Parse(tbHeight.Text);
            int animationSpeed = Int32.Parse(tbAnimSpeed.Text);
            int pauseTime = Int32.Parse(tbPauseTime.Text);

            // Every assignment below changes the settings object that was passed to the
            // constructor, the caller's own.
            settings.PicturesListUrl = tbListUrl.Text;
            // The selected value is the enum name written by FillDropDownListWithEnumValues, so
            // this parse turns it back into the same member. Enum.Parse throws if the value
            // matches no name.
            settings.IncludeRule = (SLIncludeRule)Enum.Parse(typeof(SLIncludeRule), ddlIncludeRule.SelectedValue);
            settings.CaptionTemplate = tbCaptionTemplate.Text;
            
            settings.Width = width;
            settings.Height = height;
            settings.Effect = (SLSliderEffects)Enum.Parse(typeof(SLSliderEffects), ddlEffect.SelectedValue);
            settings.AnimationSpeed = animationSpeed;
            settings.PauseTime = pauseTime;
            settings.ShowNavButtons = cbShowNextPrev.Checked;
            settings.ShowNavOnHover = cbShowNavigationOnHover.Checked;
            settings.EnableKeyboardNav = cbEnableKeyboardNavigation.Checked;
            settings.ShowControlButtons = cbShowControlButtons.Checked;

            settings.ControlButtonsAsLink = cbControlButtonsAsLink.Checked;
            settings.ControlButtonsLinkClassName = tbControlLinksCssClass.Text;

            settings.ControlButtonLocation = (SLLocation)Enum.Parse(typeof(SLLocation), ddlControlButtonsLocation.SelectedValue);
            settings.ShowCaption = cbShowCaption.Checked;
            // The option values use '.' as the decimal separator, whatever the current culture.
            settings.CaptionOpacity = Convert.ToDecimal(ddlCaptionOpacity.SelectedValue, CultureInfo.InvariantCulture);
            settings.CaptionFontColor =tbCaptionFontColor.Text;
            settings.LinkImageToItem = cbLinkImageToItem.Checked;
            // Any state other than the item-URL button being checked maps to ImageCustomUrl,
            // including the case where neither button is checked.
            settings.ImageUrlSource =  rbUseImageItemUrl.Checked ? SLImageUrlSource.ImageItem : SLImageUrlSource.ImageCustomUrl;
            settings.ImageCustomUrlTemplate = tbImageCustomUrlTemplate.Text;
            settings.PauseOnMouseHover = cbPauseOnHover.Checked;
            settings.ForceManualTransitions = cbForceManualTransitions.Checked;
            settings.ResizeImages = cbResizeImages.Checked;
            
            // This copy must come after Width and Height are assigned above. Moved earlier, it
            // would copy the old size into ImageParameters. For example, a new width of 800 would
            // leave the old width of 600 there.
            settings.ImageParameters.height = settings.Height;
            settings.ImageParameters.widht = settings.Width;
            settings.BackgroundColor = tbBackgroundColor.Text;
            
            // Same round trip as the other lists. The names come from ToString on the nested enum
            // types, and each parse throws if the posted name matches no member.
            settings.ImageParameters.horizontalAlign = (Handler.SLImageParameters.SLHorizontalAlign)Enum.Parse(typeof(Handler.SLImageParameters.SLHorizontalAlign), ddlHorizontalAlign.SelectedValue);
            settings.ImageParameters.verticalAlign = (Handler.SLImageParameters.SLVerticalAlign)Enum.Parse(typeof(Handler.SLImageParameters.SLVerticalAlign), ddlVerticalAlign.SelectedValue);
            settings.ImageParameters.imageFormat = (Handler.SLImageParameters.SLImageFormat)Enum.Parse(typeof(Handler.SLImageParameters.SLImageFormat), ddlImageFormat.SelectedValue);
            settings.ImageParameters.resizeDirection = (Handler.SLImageParameters.SLResizeDirection)Enum.Parse(typeof(Handler.SLImageParameters.SLResizeDirection), ddlResizeDirection.SelectedValue);
            settings.ImageParameters.resizeMode = (Handler.SLImageParameters.SLResizeMode)Enum.Parse(typeof(Handler.SLImageParameters.SLResizeMode), ddlResizeMode.SelectedValue);
            settings.ThemeName = tbThemeName.Text;
        }

        public void ValidateSettings()
        {


        }

        /// <summary>
        /// Creates control programmatically
        /// </summary>
        /// <param name="propsTable"></param>
        /// <param name="control"></param>
        /// <param name="propName"></param>
        /// <param name="createLabel"></param>
        /// <param name="separator"></param>
        public static void CreatePropPanel(Table propsTable, Control control, string propName, bool createLabel, bool separator)
        {
            //Set common appearance props
            if (control is TextBox)
            {
                // Classes already set on the box are kept after a leading UserInput, so "Wide"
                // becomes "UserInput Wide".
                TextBox box = control as TextBox;
                // A width set before the call, such as the 90% of the multi-line template boxes,
                // is kept; other boxes get 350px.
                if (box.Width.IsEmpty)
                    box.Width = new Unit(350);

                if (!String.IsNullOrEmpty(box.CssClass))
                    box.CssClass = "UserInput " + box.CssClass;
                else
                    box.CssClass = "UserInput";
            }
            else if (control is DropDownList)
            {
                // A drop-down's CssClass is replaced, not merged. Check boxes, radio buttons and
                // panels are left as they are.
                DropDownList list = control as DropDownList;
                list.CssClass = "UserSelect";
            }


            // Each call adds exactly one row with one cell. That cell holds a head panel, then an
            // optional body panel, then an optional separator.
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            row.Cells.Add(cell);
            propsTable.Rows.Add(row);

            Panel panelHead = new Panel();
            panelHead.CssClass = "UserSectionHead";
            cell.Controls.Add(panelHead);

            // With a label, the control goes inside a body panel and a group panel beneath the
            // text. Without one, the control sits in the head itself, which suits check boxes and
            // radio buttons that carry their own Text.
            if (createLabel)
            {
                //Create simple label
                Label label = new Label();
                label.Text = propName;
                panelHead.Controls.Add(label);

                Panel panel = new Panel();
                panel.CssClass = "UserSectionBody";
                cell.Controls.Add(panel);

                Panel panelGroup = new Panel();
                panelGroup.CssClass = "UserControlGroup";
                panel.Controls.Add(panelGroup);

                panelGroup.Controls.Add(control);
            }
            else
            {
                //Create header with single property
                panelHead.Controls.Add(control);
            }

            // The dotted separator closes a group of related rows. Callers pass true on the last
            // row of each group.
            if (separator)
            {
                Panel panelSeparator = new Panel();
                panelSeparator.CssClass = "UserDottedLine";
                cell.Controls.Add(panelSeparator);
            }
        }

        /// <summary>
        /// Puts width and height on one row. The literal markup around the boxes is added as
        /// separate opening and closing pieces, so the order of the adds decides where the div and
        /// nobr tags close.
        /// </summary>
        public void AddWidthHeightControl(Table propsTable)
        {

            // The two text boxes are never passed to CreatePropPanel, only this panel is. Their
            // 45px width and UserInput class are therefore set here directly, with class written
            // as a raw attribute.
            Panel tablePanel = new Panel();
            tbWidth = new TextBox();
            tbWidth.ID = "DorririoWidth";
            tbWidth.Width = Unit.Pixel(45);
            tbWidth.Attributes.Add("class", "UserInput");
            tbWidth.Attributes.Add("style", "text-align:right;");

            tbHeight = new TextBox();
            tbHeight.ID = "DorririoHeight";
            tbHeight.Width = Unit.Pixel(45);
            tbHeight.Attributes.Add("class", "UserInput");
            tbHeight.Attributes.Add("style", "text-align:right;");

            // The nobr wrapper keeps the labels, the boxes and the px units on a single line.
            tablePanel.Controls.Add(new LiteralControl("<div class=\"UserControlGroup\"><nobr>"));

            tablePanel.Controls.Add(new LiteralControl(String.Format("{0}: ", SLStrings.SettingsWidthLabel)));
            tablePanel.Controls.Add(tbWidth);
            tablePanel.Controls.Add(new LiteralControl(String.Format(" {0} &nbsp; ", SLStrings.SettingsPxLabel)));

            tablePanel.Controls.Add(new LiteralControl(String.Format("{0}: ", SLStrings.SettingsHeightLabel)));
            tablePanel.Controls.Add(tbHeight);
            tablePanel.Controls.Add(new LiteralControl(String.Format(" {0}", SLStrings.SettingsPxLabel)));

            tablePanel.Controls.Add(new LiteralControl("</nobr></div>"));

            // Passed with createLabel false, so the whole panel sits in the row's head, and the
            // row gets no separator.
            CreatePropPanel(propsTable, tablePanel, "", false, false);
        }


        /// <summary>
        /// The runtime type of selectedItem decides which enum is listed. Each item shows a display
        /// name as its text and uses the enum name as its value, the form ApplyChanges hands to
        /// Enum.Parse.
        /// </summary>
        public static void FillDropDownListWithEnumValues(Enum selectedItem, DropDownList list)
        {
            Type enumType = selectedItem.GetType();

            // Clearing first means a repeated call replaces the items instead of adding
            // duplicates.
            list.Items.Clear();
            Array enumValues = Enum.GetValues(enumType);
            // Items appear in the order Enum.GetValues returns them, sorted by underlying value.
            foreach (Enum item in enumValues)
            {
                string itemName = Utilities.GetEnumValueDisplayName(item);
                ListItem li = new ListItem(itemName, item.ToString());
                // The item equal to selectedItem starts selected. If no member compares equal,
                // none is marked selected here.
                if (item.CompareTo(selectedItem) == 0)
                    li.Selected = true;

                list.Items.Add(li);
            }
        }
    }
}
