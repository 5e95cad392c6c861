using I2.Loc;
using System.Text;

namespace EvsaLin.Languages.I2
{
	/// <summary>
	/// Static wrapper around localisation. Used to allow translation
	/// of text through code.
	/// </summary>
	public class Localization
	{
		#region public static

		/// <summary>
		/// Get the localized text by key.
		/// </summary>
		/// <param name="key">Localization Key.</param>
		public static string Get ( string key )
		{
			// Get localised string
			string translated = ScriptLocalization.Get ( key );
			// For joined-word languages, a space goes between characters without doubling existing
			// spaces. Markup from <, [, ( or { to its matching closer is copied unchanged. For
			// example, "AB<b>C" becomes "A B<b> C".
			if ( !string.IsNullOrEmpty ( translated ) && LocalizationManager.HasJoinedWords ) {
				// Insert a space between characters, keeping bracketed markup untouched
				StringBuilder builder = new StringBuilder ();
				int i = 0;
				while ( i < translated.Length ) {
					char currentChar = translated [ i ];
					int iAlternate = "<[({".IndexOf ( currentChar );
					if ( iAlternate > -1 ) {
						int lastIndex = translated.IndexOf ( ">])}" [ iAlternate ], i ) + 1;
						// With no closer, the rest of the string is copied as it is.
						if ( lastIndex == 0 ) {
							lastIndex = translated.Length;
						}
						builder.Append ( translated.Substring ( i, lastIndex - i ) );
						i = lastIndex;
					} else {
						bool needsSpaceBack = i > 0 && translated[i - 1] == ' ';
						bool needsSpaceForward = currentChar == ' ';
						if ( !needsSpaceBack && !needsSpaceForward && i > 0 ) {
							builder.Append ( ' ' );
						}
						builder.Append ( currentChar );
						i++;
					}
				}
				translated = builder.ToString ();
			}
			return translated;
		}

		/// <summary>
		/// Gets the localized text by key and sets the size
		/// </summary>
		/// <param name="key">Localization Key.</param>
		/// <param name="size">Size of the font used for the translated text</param>
		public static string Get ( string key, int size )
		{
			string translated = Get( key );

			// An empty translation returns empty rather than an empty size tag.
			if ( string.IsNullOrEmpty( translated ) ) {
				return string.Empty;
			}

			// The spacing pass already ran, so this tag is not split.
			return string.Format("<size={0}>{1}</size>", size.ToString(), translated);
		}

		#endregion
	}
}
