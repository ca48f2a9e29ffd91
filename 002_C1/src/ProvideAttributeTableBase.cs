using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;

/// <summary>
/// Provides support methods for classes that provide design-time attributes.
/// </summary>
public abstract class ProvideAttributeTableBase : IProvideAttributeTable
{
	#region Private fields

	/// <summary>
	/// Helper class to build attribute tables (required by Visual Studio design-time services).
	/// </summary>
	AttributeTableBuilder builder;

	#endregion

	#region Public and Protected API (Attribute Table)

	/// <summary>
	/// Gets the attribute table (required by Visual Studio design-time services).
	/// This method allows access to the attribute table that defines the
	/// attributes (such as custom serializers and editors) for all members of
	/// the classes it describes.
	/// </summary>
	public AttributeTable AttributeTable
    {
        get
        {
		    // Add the documentation strings from the regular code documentation
			try
			{
			    // A new builder is made on every read, so attributes from an earlier read never
			    // carry into the next table.
			    this.Builder = new AttributeTableBuilder();
				// Descriptions go in before the hook runs. If loading them fails, only a message
				// is shown and the table is still built from the hook's attributes.
				ProvideAttributeTableBase.AddDescriptions(this.GetType().Assembly, this.Builder);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error loading class/method descriptions");
			}
			
			// Workaround for VS2010 issue: in some cases the execption in getting an attribute table is hidden so we show it explicitly
			try
			{
			    // The hook's helpers all write into the builder set above, so the hook must run
			    // after it is created.
			    this.AttributeTableHook();
			    return this.Builder.CreateTable();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error loading design attributes");
				throw;
			}
        }
    }

	/// <summary>
	/// Helper class to build attribute tables (required by Visual Studio design-time services).
	/// </summary>
	protected AttributeTableBuilder Builder
	{
		get { return this.builder; }
		private set { this.builder = value; }
	}
        
	/// <summary>
	/// Adds custome attributes to a type.
	/// </summary>
	/// <typeparam name="T">The source type.</typeparam>
	/// <param name="attributes">The attributes to add.</param>
    protected void AddCustomAttributes<T>(params Attribute[] attributes)
    {
        this.Builder.AddCustomAttributes(typeof(T), attributes);
    }

	/// <summary>
	/// Adds custom attributes to a property.
	/// </summary>
	/// <typeparam name="T">The source type.</typeparam>
	/// <param name="expr">A property's callback.</param>
	/// <param name="attributes">The attributes to add.</param>
    protected void AddCustomAttributes<T>(Expression<Func<T, object>> expr, params Attribute[] attributes)
    {
        this.Builder.AddCustomAttributes(typeof(T), GetMemberName(expr), attributes);
    }

	/// <summary>
	/// Helper class to add DesignFeature attributes to derived classes of the control.
	/// </summary>
	/// <param name="type">The type to be processed.</param>
	void Common(Type type)
	{
	    // The direct base type is read before the loop's null check, so the type passed in must
	    // have a base type.
	    if (type.BaseType.Assembly.GetName().Name.StartsWith("C1.") && !type.BaseType.IsAbstract)
            return;

		// Walks up from the given type. The feature goes on the first type in the chain whose
		// assembly is a C1 assembly, which can be a base type rather than the type passed in.
		while (type != null && type != typeof(object))
		{
			if (IsC1Assembly(type.Assembly))
			{
				this.Builder.AddCustomAttributes(type, new FeatureAttribute(typeof(AboutContextMenuProvider)));
	            return;
			}

			type = type.BaseType;
		}
	}

	/// <summary>
	/// Helper method to determine when the control is C1 control (determines by checking assembly for C1ProductInfo attribute).
	/// </summary>
	/// <param name="asm">The assembly.</param>
	/// <returns>True if the control is C1 control, False aetherwise.</returns>
	static bool IsC1Assembly(Assembly asm)
	{
		var attrs = asm.GetCustomAttributes(false);
		foreach (var attr in attrs)
		{
			// Matched by type name, not by type, so no reference to the attribute's assembly is
			// needed and any namespace qualifies.
			if (attr.GetType().Name == "C1ProductInfoAttribute")
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Use Main<T>() to mark custom controls that will appear in the main part of the Toolbox.
	/// </summary>
	/// <typeparam name="T">Type of custom control derived from FrameworkElement.</typeparam>
	protected void Main<T>() where T : FrameworkElement
	{
	    this.Common(typeof(T));
	    // Only this category is registered with true as the second argument; the sub-categories
	    // below pass false.
	    this.AddCustomAttributes<T>(new ToolboxCategoryAttribute("VelteNor", true));
		this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.Yes);
	}

	/// <summary>
	/// Use Basic<T>() instead to mark custom controls that will appear in the "Basic Controls" part of the
	/// Toolbox instead of the main part (such as Button, Label, and TextBox).
	/// </summary>
	/// <typeparam name="T">Type of custom control derived from FrameworkElement.</typeparam>
	protected void Basic<T>() where T : FrameworkElement
	{
	    this.Common(typeof(T));
	    this.AddCustomAttributes<T>(new ToolboxCategoryAttribute("VelteNor/Basic Controls", false));
		this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.Yes);
	}

	/// <summary>
	/// Use BasicBlendOnly<T>() to mark custom controls that appear in the "Basic Controls" part of the
	/// Toolbox in Expression Blend and are hidden from the Toolbox in Visual Studio.
	/// </summary>
	/// <typeparam name="T">Type of custom control derived from FrameworkElement.</typeparam>
	protected void BasicBlendOnly<T>() where T : FrameworkElement
	{
	    this.Common(typeof(T));
	    // The host is fixed for the whole process. In Blend the control is listed under Basic
	    // Controls; in Visual Studio it is hidden.
	    switch (HostType)
	    {
	        case HostType.Expression:
	            this.AddCustomAttributes<T>(new ToolboxCategoryAttribute("VelteNor/Basic Controls", false));
	            this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.Yes);
                break;
	        case HostType.VisualStudio:
	            this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.No);
	            break;
	    }
	}

	/// <summary>
	/// Use Panel<T>() to mark custom controls that will appear in the "Panel" part of the Toolbox.
	/// </summary>
	/// <typeparam name="T">Type of custom control derived from FrameworkElement.</typeparam>
	protected void Panel<T>() where T : FrameworkElement
	{
	    this.Common(typeof(T));
	    this.AddCustomAttributes<T>(new ToolboxCategoryAttribute("VelteNor/Panels", false));
		this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.Yes);
	}

	/// <summary>
	/// Use Part<T>() to display controls in the Toolbox under the "Control Parts" category.
	/// </summary>
	/// <param name="type">Type of custom control derived from FrameworkElement.</param>
	void Part(Type type)
	{
	    this.Common(type);
	    // The same host split as BasicBlendOnly: listed under Control Parts in Blend, hidden in
	    // Visual Studio.
	    switch (HostType)
	    {
	        case HostType.Expression:
	            this.Builder.AddCustomAttributes(type, new ToolboxCategoryAttribute("VelteNor/Control Parts", false));
			    this.Builder.AddCustomAttributes(type, ToolboxBrowsableAttribute.Yes);
				break;
			case HostType.VisualStudio:
	            this.Builder.AddCustomAttributes(type, ToolboxBrowsableAttribute.No);
                break;
	    }
	}

	protected void PartGeneric(Type type)
	{
        // This entry takes a Type so generic types can be registered, which cannot always be
        // written as a type argument to Part<T>. The checks are only trace assertions and do not
        // stop the call.
        Trace.Assert(type.IsGenericType);
        Trace.Assert(typeof(FrameworkElement).IsAssignableFrom(type));
        this.Part(type);
	}

    protected void Part<T>() 
        where T : FrameworkElement
    {
        this.Part(typeof(T));
    }

	/// <summary>
	/// Use NoBrowsable<T>() instead to mark custom controls that should not be available at all in the Toolbox because
	/// they are not designed to be used alone (e.g. ListBoxItem) but are intended to be part of another control (e.g. ListBox).
	/// </summary>
	/// <typeparam name="T">Type of custom control derived from FrameworkElement.</typeparam>
	protected void NoBrowsable<T>() where T : FrameworkElement
	{
	    this.Common(typeof(T));
	    this.AddCustomAttributes<T>(ToolboxBrowsableAttribute.No);
	}

	#endregion

	#region Public and Protected API (MemberName Helpers)

	/// <summary>
	/// Gets the name of the member that is the subject of a particular expression.
	/// </summary>
	/// <typeparam name="T">Type of the member.</typeparam>
	/// <param name="expr">The expression.</param>
	/// <returns>The name of the member that is the subject of a particular expression.</returns>
	public static string GetMemberName<T>(Expression<Func<T, object>> expr)
	{
		System.Linq.Expressions.Expression body = expr.Body;
		
		// A value-type property such as Margin is boxed to object, which wraps the access in a
		// Convert UnaryExpression. A reference-type property arrives as a bare MemberExpression.
		// Any other shape, such as a method call, fails the cast.
		MemberExpression member = body as MemberExpression;
		if (member == null)
		    member = (MemberExpression)(((UnaryExpression)body).Operand);
		return member.Member.Name;
	}

	/// <summary>
	/// Gets the PropertyIdentifier instance from the property expression.
	/// This is a helper methods shortening code in OverrideMetadata(..) and used to determine dependency property information.
	/// </summary>
	/// <typeparam name="T">The type of the element.</typeparam>
	/// <param name="expr">The property expression.</param>
	/// <returns>The DP info.</returns>
	protected static PropertyIdentifier GetPropertyIdentifier<T>(Expression<Func<T, object>> expr)
	{
		// The identifier uses T, not the declaring type; e.g.
		// GetPropertyIdentifier<FrameworkElement>(x => x.Margin) gives FrameworkElement plus
		// "Margin".
		return new PropertyIdentifier(typeof(T), GetMemberName(expr));
	}

	public static void BrowsableFalse(AttributeCallbackBuilder callbackBuilder, List<string> memberNames)
	{
		// Each named member is hidden from the property browser; an empty list adds nothing.
		foreach (string name in memberNames)
		{
			callbackBuilder.AddCustomAttributes(name, 
			                                    new BrowsableAttribute(false));
		}
	}

	#endregion

	#region Documentation

	/// <summary>
	/// Parses a definition of XML node of API. Selects the "summary" node and returns the value of it.
	/// </summary>
	/// <param name="member">The definition of API as XML node.</param>
	/// <returns>The content og "summary" node (excluding XML tags).</returns>
    static string ParseDescription(XElement member)
    {
    	// Stays null when there is no summary or it has no nodes. Appending with += treats the
    	// starting null as empty text.
    	string description = null;
    	
        // Descendants finds a summary at any depth, and only the first one is used.
        var summ = member.Descendants("summary").FirstOrDefault();
        if (summ != null)
        {
        
        	// Nested text is reached here as its own Text node. An element whose string has no
        	// quote after its last dot adds nothing, so for <c>x</c> only "x" is added.
        	var nodes = summ.DescendantNodes();
        	if (nodes != null)
        	{
	            foreach (var node in nodes)
	            {
	                if (node.NodeType == XmlNodeType.Text)
	                {
	                	description += node.ToString();
	                }
	                else
	                {
	                	var str = node.ToString();
	                	// For <see cref="P:N.C1NumericBox.Value" /> the last dot precedes "Value"
	                	// and the last quote follows it, so "Value" is appended.
	                	var start = str.LastIndexOf('.');
	                	var end = str.LastIndexOf('\"');
	                	if (end > start)
	                	{
	                		description += str.Substring(start + 1, end - start - 1);
	                	}
	                }
	            }
        	}
        }
        
        return description;
    }

	/// <summary>
    /// Helper method; generate the documentation description attributes and
	/// add them to the specified table.
    /// </summary>
    internal static void AddDescriptions(AttributeTableBuilder b)
    {
        AddDescriptions(System.Reflection.Assembly.GetExecutingAssembly(), b);
    }

	/// <summary>
    /// Helper method; generate the documentation description attributes and
	/// add them to the specified table.
    /// </summary>
    internal static void AddDescriptions(Assembly designAssembly, AttributeTableBuilder b)
    {
		var name = designAssembly.GetName().Name;
		
		int last = -1;
		// The control assembly name is the design assembly name cut before the first suffix found,
		// trying .VisualStudio, then .Expression, then .Design; e.g.
		// "C1.Phone.VisualStudio.Design" gives "C1.Phone".
		last = name.IndexOf(".VisualStudio");
		if (last < 0)
		{
			last = name.IndexOf(".Expression");
		}
		if (last < 0)
		{
			last = name.IndexOf(".Design");
		}
		// A suffix at index 0 would leave an empty prefix, so that case also ends here; with no
		// suffix at all, no descriptions are added.
		if (last <= 0)
		{
			return;
		}
		
		var controlAssemblyName = name.Substring(0, last);
        var referencedAssemblies = designAssembly.GetReferencedAssemblies();
        // First throws if no referenced assembly name contains the prefix. With several matches,
        // the first in reference order is used.
        var refAsm = referencedAssemblies.First(a => a.Name.Contains(controlAssemblyName));
        // This full display name is appended to each type name below to form an assembly-qualified
        // name, e.g. "N.Foo, " followed by the name, version, culture and key token.
        var controlAssembly = ", " + refAsm.ToString();
		
		Stream s = null;
		if (s == null)
		{
			// look for the xml resource with a loose name
			foreach (string rn in designAssembly.GetManifestResourceNames())
			{
				// Only one resource is loaded: the first, in manifest order, that ends in .xml and
				// has no ".jp." in its name, compared case-insensitively.
				if (rn.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) &&
				    rn.IndexOf(".jp.", StringComparison.OrdinalIgnoreCase) < 0)
				{
					s = designAssembly.GetManifestResourceStream(rn);
					break;
				}
			}
		}

		var doc = XDocument.Load(new StreamReader(s));
		foreach (var member in doc.Descendants("member"))
		{
			var memberId = (string)member.Attribute("name");
			// Only type ("T:") and property ("P:") entries are used; ids follow the XML
			// documentation format, e.g. "P:N.C1NumericBox.Value".
			bool isType = memberId.StartsWith("T:", StringComparison.OrdinalIgnoreCase);
			if (isType || memberId.StartsWith("P:", StringComparison.OrdinalIgnoreCase))
			{
				var lastDot = memberId.Length;
				string str;
				if (isType)
				{
					str = memberId.Substring(2);
				}
				else
				{
					// ignore methods
					if (memberId.Contains("("))
					{
						continue;
					}
                    // For "P:N.C1NumericBox.Value", lastDot is the index of the final dot, so str
                    // becomes "N.C1NumericBox" and memberName below becomes "Value".
                    lastDot = memberId.LastIndexOf('.');
                    str = memberId.Substring(2, lastDot - 2);
				}
				
                str += controlAssembly;
				// Entries whose type cannot be found in the control assembly give null and are
				// skipped.
				var curType = Type.GetType(str);
				// Only public classes deriving from FrameworkElement are described. For a property
				// entry, this tests the type that owns the property.
				if (curType != null && curType.IsPublic && curType.IsClass && curType.IsSubclassOf(typeof(FrameworkElement)))
				{
					var description = ParseDescription(member) ?? String.Empty;
					description = description.Trim();
					// Whitespace runs collapse to single spaces, e.g. "Gets the\n    value."
					// becomes "Gets the value."; a missing summary gives an empty description.
					description = String.Join(" ", description.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
					if (isType)
					{
						// A DescriptionAttribute declared directly on the type wins over the XML
						// text. Inherited ones are not looked at.
						if (!HasDescriptionAttribute(curType))
						{
						    b.AddCustomAttributes(curType, new DescriptionAttribute(description));
						}
					}
					else
					{
                        var memberName = memberId.Substring(lastDot + 1);

                        // DeclaredOnly limits this to public instance properties declared on
                        // curType itself; other entries add nothing.
                        var pi = curType.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                        if (pi != null)
                        {
                            if (!HasDescriptionAttribute(pi))
                            {
                                b.AddCustomAttributes(curType, memberName, new DescriptionAttribute(description));
                            }
                        }
                    }
				}
			}
		}
	}

	private static bool HasDescriptionAttribute(Type type)
	{
		var descriptions = type.GetCustomAttributes(typeof(DescriptionAttribute), false);
		
		if (descriptions != null && descriptions.Length > 0)
		{
			return true;
		}
		
		return false;
	}

	private static bool HasDescriptionAttribute(PropertyInfo pi)
	{
		var descriptions = pi.GetCustomAttributes(typeof(DescriptionAttribute), false);
		
		if (descriptions != null && descriptions.Length > 0)
		{
			return true;
		}
		
		return false;
	}

	#endregion

	#region IProvideAttributeTable

	/// <summary>
	/// When deriving from this class, please do not override this method or AttributeTable property,
	/// rather implement the AttributeTableHook method and use methods from this class to define the attributes.
	/// </summary>
	protected abstract void AttributeTableHook();
	
	#endregion

	#region Host-specific types

	/// <summary>
	/// Container class for parent adapters.
	/// </summary>
	public class ContentControlParentAdapter : ParentAdapter
	{
	    /// <summary>
	    /// Returns true if current object can be parents.
	    /// </summary>
	    /// <param name="parent"></param>
        /// <param name="childType"></param>
        /// <returns></returns>
        public override bool CanParent(ModelItem parent, Type childType)
        {
            // Accepts any child type, but only while Content is unset, so the control takes at
            // most one dropped child.
            return typeof(ContentControl).IsAssignableFrom(parent.ItemType) && !parent.Content.IsSet;
        }

	    /// <summary>
	    /// Sets child as the content of newParent when the content is not set yet.
	    /// </summary>
	    /// <param name="newParent"></param>
	    /// <param name="child"></param>
	    public override void Parent(ModelItem newParent, ModelItem child)
		{
	    	if (newParent != null && child != null)
	    	{
                // If Content is already set, the child is not parented and nothing changes.
                if (!newParent.Content.IsSet)
				{
					// Alignment and margin on the child are cleared so it uses its default layout
					// inside the new parent.
					child.Properties[GetPropertyIdentifier<FrameworkElement>(x => x.HorizontalAlignment)].ClearValue();
					child.Properties[GetPropertyIdentifier<FrameworkElement>(x => x.VerticalAlignment)].ClearValue();
					child.Properties[GetPropertyIdentifier<FrameworkElement>(x => x.Margin)].ClearValue();
					newParent.Content.SetValue(child);
				}
	    	}
	    }

        /// <summary>
        /// Clears the content of currentParent.
        /// </summary>
        /// <param name="currentParent"></param>
        /// <param name="newParent"></param>
        /// <param name="child"></param>
        public override void RemoveParent(ModelItem currentParent, ModelItem newParent, ModelItem child)
		{
            // The whole Content is cleared whatever the child is, since it holds a single value.
            if (currentParent != null)
				currentParent.Content.ClearValue();
		}
	}

	/// <summary>
	/// Base class for items control parent adapters.
	/// </summary>
	public abstract class ItemsControlParentAdapter<TItemsControl> : ParentAdapter
		where TItemsControl : ItemsControl
	{
		/// <summary>
		/// Gets whether parent can parent child.
		/// </summary>
		/// <param name="parent">The new parent.</param>
		/// <param name="childType">The type of the child.</param>
		/// <returns>True if parent can parent child, False aetherwise.</returns>
		public override bool CanParent(ModelItem parent, Type childType)
		{
			// Both the parent type and the child's item type must match. Any other child is
			// handled by RedirectParent.
			if (typeof(TItemsControl).IsAssignableFrom(parent.ItemType) && IsItemAssignableFrom(childType))
				return true;

			return false;
		}

		/// <summary>
		/// Parents child to newParent.
		/// </summary>
		/// <param name="newParent"></param>
		/// <param name="child"></param>
		public override void Parent(ModelItem newParent, ModelItem child)
		{
			if (newParent != null && child != null)
			{
                // The child is appended at the end of the Content collection.
                newParent.Content.Collection.Add(child);
			}
		}

		/// <summary>
		/// Removes child from the items of currentParent.
		/// </summary>
		/// <param name="currentParent"></param>
		/// <param name="newParent"></param>
		/// <param name="child"></param>
		public override void RemoveParent(ModelItem currentParent, ModelItem newParent, ModelItem child)
		{
			if (currentParent != null && child != null)
				currentParent.Content.Collection.Remove(child);
		}

		/// <summary>
		/// If the child type is an item type, returns the parent; otherwise, if the parent has a selected item,
		/// returns the model item of the selected item.
		/// </summary>
		/// <param name="parent">The parent, of which parent adapter we are in.</param>
		/// <param name="childType">The type of child being dragged in.</param>
		public override ModelItem RedirectParent(ModelItem parent, Type childType)
		{
			if (typeof(TItemsControl).IsAssignableFrom(parent.ItemType))
			{
				if (IsItemAssignableFrom(childType))
					return parent;

				// A non-item child dropped on a non-empty control goes to the model item of the
				// selected item, or null if there is no selection or no match. An empty control
				// falls back to the base behaviour.
				if (parent.Content.Collection.Count > 0)
				{
					// The cast relies on the parent type check above.
					var ic = (TItemsControl)parent.GetCurrentValue();
					var selectedItem = FindSelectedItem(ic);
					if (selectedItem != null)
					{
						ModelItem mi = null;
						
						foreach (var child in parent.Content.Collection)
						{
							// Compares live values; the first child whose current value equals the
							// selection is used.
							if (child.GetCurrentValue().Equals(selectedItem))
							{
								mi = child;
								break;
							}
						}
						
						if (mi != null)
							return mi;
					}
					return null;
				}
			}

			return base.RedirectParent(parent, childType);
		}

		protected abstract object FindSelectedItem(TItemsControl itemControl);

		protected abstract bool IsItemAssignableFrom(Type childType);
	}

	/// <summary>
	/// Base class for items control parent adapters.
	/// </summary>
	public abstract class ItemsControlParentAdapter<TItemsControl, TItem> : ItemsControlParentAdapter<TItemsControl>
		where TItemsControl : ItemsControl 
	{
		protected override bool IsItemAssignableFrom(Type childType)
		{
			return typeof(TItem).IsAssignableFrom(childType);
		}
	}

	/// <summary>
	/// Parent adapter for item controls that does not allow an item to be parented to another item.
	/// </summary>
	public class ItemParentAdapter<TItem> : ContentControlParentAdapter
	{
        public override bool CanParent(ModelItem parent, Type childType)
        {
            // An item may not be dropped into another item; any other child follows the
            // single-content rule.
            if (typeof(TItem).IsAssignableFrom(parent.ItemType) && typeof(TItem).IsAssignableFrom(childType))
            {
                return false;
            }

            return base.CanParent(parent, childType);
        }
    }

	/// <summary>
	/// Decided once per process from the main module name: "devenv.exe" means Visual Studio, and
	/// any other host is treated as Blend.
	/// </summary>
	private static HostType HostType = (Process.GetCurrentProcess().MainModule.ModuleName == "devenv.exe")
		? HostType.VisualStudio
		: HostType.Expression;

	#endregion
}
