/*
 * Behavior that rejects any edit whose full TextBox text fails a regular expression, putting back
 * the last accepted text and selection. SelectionChanged keeps recording the caret and selection.
 * TextChanged checks each new text and either rolls it back or records it as accepted.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Yandex.Money.WP.View.Behaviors
{
	public class TextBoxInputRegexFilterBehavior : Behavior<TextBox>
	{
		private Regex _regex;
		/// <summary>
		/// This starts empty, so a first input that fails the pattern reverts the box to an empty
		/// string.
		/// </summary>
		private string _matchedText = "";
		private int _matchedSelectionStart;
		private int _matchedSelectionLength;

		public string RegularExpression
		{
			get
			{
				return _regex == null ? null : _regex.ToString();
			}
			set
			{
				// A null or empty pattern turns filtering off, so every edit is accepted.
				_regex = string.IsNullOrEmpty(value) ? null : new Regex(value);
			}
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.TextChanged += AssociatedObjectTextChanged;
			AssociatedObject.SelectionChanged += AssociatedObjectSelectionChanged;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.TextChanged -= AssociatedObjectTextChanged;
			AssociatedObject.SelectionChanged -= AssociatedObjectSelectionChanged;
		}

		private void AssociatedObjectTextChanged(object sender, TextChangedEventArgs e)
		{
			if (_regex != null && !_regex.IsMatch(AssociatedObject.Text))
			{
				// Assigning Text raises TextChanged again. With an unchanged pattern, the restored
				// text matches and is simply recorded again.
				AssociatedObject.Text = _matchedText;
				AssociatedObject.Select(_matchedSelectionStart, _matchedSelectionLength);
			}
			_matchedText = AssociatedObject.Text;
		}

		private void AssociatedObjectSelectionChanged(object sender, RoutedEventArgs e)
		{
			_matchedSelectionStart = AssociatedObject.SelectionStart;
			_matchedSelectionLength = AssociatedObject.SelectionLength;
		}
	}
}
