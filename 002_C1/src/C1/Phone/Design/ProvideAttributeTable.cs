/*
 * Registers design-time metadata for the phone controls by overriding AttributeTableHook, which
 * the base class runs each time its AttributeTable property builds a fresh table. Each helper call
 * sets a control's Toolbox category and visibility, and some controls also get the About
 * context-menu feature. The Blend-only helpers choose the host once, by whether the process is
 * devenv.exe.
 */
namespace C1.Phone.Design {

	using System;
	using System.ComponentModel;
	using System.Windows.Controls;
	using Microsoft.Windows.Design;
	using Microsoft.Windows.Design.Metadata;
	using Microsoft.Windows.Design.PropertyEditing;
        
	/// <summary>
	/// Attribute table for the C1.Phone controls.
	/// </summary>
	public class ProvideAttributeTable : ProvideAttributeTableBase
	{
		/// <summary>
		/// Mark new items in the Toolbox and modify their properties.
		/// </summary>
		protected override void AttributeTableHook()
		{
			// Part hides these helper controls from the Visual Studio Toolbox but lists them under
			// "Control Parts" in Blend.
			Part<C1BrushBuilder>();
			Part<C1LayoutTransformer>();
			Part<C1Popup>();
			// Main makes the picker browsable in the top-level Toolbox category, while its two
			// selectors below stay parts.
			Main<C1DateTimePicker>();
			Part<C1DateSelector>();
			Part<C1TimeSelector>();
			
			Part<C1LoopingList>();
			Part<C1LoopingListItem>();
			Part<C1LoopingPanel>();
			
			Main<C1ContextMenu>();
			Main<C1ProgressBar>();
			Main<C1ToggleSwitch>();
			// NoBrowsable hides this type in every host.
			NoBrowsable<C1.Phone.ProgressBarInternal.C1RelativeAnimatingContentControl>();


            Main<C1MaskedTextBox>();


            Main<C1NumericBox>();
            // Watermark is edited with the untyped string editor instead of the property's default
            // editor.
            AddCustomAttributes<C1NumericBox>(x => x.Watermark,
                new EditorAttribute(typeof (C1.Design.UntypedStringEditor),
                    typeof (PropertyValueEditor)));
            // GetMemberName yields "Value" from the lambda, unwrapping the conversion node that
            // appears when a value-typed property is boxed to object.
            AddCustomAttributes<C1NumericBox>(
                new DefaultBindingPropertyAttribute(GetMemberName<C1NumericBox>(n => n.Value)));
            // Each of these properties is grouped under "Common Properties" in the property grid.
            AddCustomAttributes<C1NumericBox>(x => x.Value,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Maximum,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Minimum,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Increment,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Format,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.IsReadOnly,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Delay,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Interval,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.Culture,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.ShowButtons,
                new System.ComponentModel.CategoryAttribute("Common Properties"));
            AddCustomAttributes<C1NumericBox>(x => x.TextAlignment,
                new System.ComponentModel.CategoryAttribute("Common Properties"));


			// Panel lists the control under the "Panels" subcategory in both hosts.
			Panel<C1UniformGrid>();

			Part<C1ValidationDecorator>();

			Panel<C1WrapPanel>();

			Part<C1LayoutRounder>();


			Basic<C1MenuItem>();
			// StringConverter lets Header be typed as plain text in the property grid.
			AddCustomAttributes<C1MenuItem>(x => x.Header,
				new TypeConverterAttribute(typeof(System.ComponentModel.StringConverter)));
			// New items added to Items are limited to menu items and separators.
			AddCustomAttributes<C1MenuItem>(x => x.Items,
				new NewItemTypesAttribute(typeof(C1MenuItem), typeof(C1Separator)));

            // BasicBlendOnly shows the control under Basic Controls in Blend and hides it in
            // Visual Studio.
            BasicBlendOnly<C1Separator>();

            BasicBlendOnly<C1TextBoxBase>();
            AddCustomAttributes<C1TextBoxBase>(x => x.Watermark,
                new EditorAttribute(typeof (C1.Design.UntypedStringEditor),
                    typeof (PropertyValueEditor)));
        }
	}
}
