/*
 * Adds two attached string properties for an AvalonEdit TextEditor. SyntaxFile loads a
 * highlighting definition from an embedded resource, extends it with module keyword sets and
 * installs it on the editor. Highlighter passes the editor and the name to HighlighterManager.
 * Both callbacks cast the target to TextEditor, so attaching either property to any other element
 * throws InvalidCastException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using TeldaVan.Core.Editors;
using TeldaVan.Core.Project;

namespace TeldaVan.Behaviours
{
	public class TextEditorBehaviour
	{
		public static DependencyProperty SyntaxFileProperty =
			DependencyProperty.RegisterAttached("SyntaxFile", typeof(string), typeof(TextEditorBehaviour),
				new FrameworkPropertyMetadata((string)null, new PropertyChangedCallback(OnSyntaxFileChanged)));

		public static string GetSyntaxFile(DependencyObject target)
		{
			return (string)target.GetValue(SyntaxFileProperty);
		}

		public static void SetSyntaxFile(DependencyObject target, string value)
		{
			target.SetValue(SyntaxFileProperty, value);
		}

		private static void OnSyntaxFileChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			TextEditor editor = (TextEditor)target;
			string newValue = (string)e.NewValue;
			// A null value is skipped, so clearing the property leaves the previous highlighting
			// in place.
			if (newValue != null)
			{
				// The name maps to an embedded resource "TeldaVan.Data.<name>.xshd", so SyntaxFile
				// "Sql" loads "TeldaVan.Data.Sql.xshd" from the assembly holding MainWindow.
				using (Stream s = typeof(TeldaVan.MainWin.MainWindow).Assembly.GetManifestResourceStream( "TeldaVan.Data."+ newValue + ".xshd"))
				{
					// A name with no matching embedded resource fails here instead of leaving the
					// editor without highlighting.
					if(s == null) {
						throw new InvalidOperationException("Could not find embedded resource");
					}
					using (XmlReader reader = new XmlTextReader(s))
					{
							// Keyword rules are appended after the rules from the file. Keywords
							// are escaped and joined into one case-insensitive whole-word pattern:
							// "a.b" and "x" give (?<!\w)(?:a\.b|x)(?!\w). Sets with no keywords
							// are filtered out because an empty alternation would match the empty
							// string. A null Color leaves Foreground null.
							IHighlightingDefinition highlighting =
								HighlightingLoader.Load(reader, HighlightingManager.Instance);
							// Module keyword sets marked UseInHighlighting join the definition, each in its Color.
							foreach (var set in ModuleManager.Instance.KeywordSets.Where(x => x.UseInHighlighting && x.GetKeywords().Count > 0))
								highlighting.MainRuleSet.Rules.Add(new HighlightingRule
								{
									Regex = new Regex(@"(?<!\w)(?:" + String.Join("|", set.GetKeywords().Select(Regex.Escape)) + @")(?!\w)", RegexOptions.IgnoreCase),
									Color = new HighlightingColor { Foreground = set.Color == null ? null : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(set.Color)) },
								});
							// The definition is assigned only after every keyword rule has been
							// added.
							editor.SyntaxHighlighting = highlighting;
					}
				}
			}
		}



		public static DependencyProperty HighlighterProperty =
			DependencyProperty.RegisterAttached("Highlighter", typeof(string), typeof(TextEditorBehaviour),
				new FrameworkPropertyMetadata((string)null, new PropertyChangedCallback(OnHighlighterChanged)));

		public static string GetHighlighter(DependencyObject target)
		{
			return (string)target.GetValue(HighlighterProperty);
		}

		public static void SetHighlighter(DependencyObject target, string value)
		{
			target.SetValue(HighlighterProperty, value);
		}

		private static void OnHighlighterChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			TextEditor textEditor = (TextEditor)target;
			string newValue = (string)e.NewValue;
			if (newValue != null)
			{
				// A null name registers nothing.
				HighlighterManager.Instance.Register(textEditor, newValue);
			}
		}
	}
}
