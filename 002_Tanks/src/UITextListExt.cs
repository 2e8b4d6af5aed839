/*
 * Keeps a capped history of paragraphs and shows a window of their wrapped lines in one label,
 * chosen by a scroll value from 0 to 1. Add stores a paragraph. Rebuild then re-wraps every
 * paragraph with the label's font settings, counts the lines, sizes the scroll bar and calls
 * UpdateVisibleText to write the visible slice. The scroll value arrives either directly, or
 * through the scroll bar's change event into OnScrollBar when a bar is assigned. Update rebuilds
 * whenever the label's size changes, and the style picks the pivot and whether scrolling starts at
 * the last lines or the first.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Scrollable text list that keeps a limited history of paragraphs. Add entries using Add().
/// Optionally assign a scroll bar and set the style to Chat or Text as desired.
/// </summary>

[AddComponentMenu("NGUI/UI/Text List Ext")]
public class UITextListExt : MonoBehaviour
{
	public UILabel textLabel;
	public UIProgressBar scrollBar;
	public Style style;
	public System.Action onRemove;

	/// <summary>
	/// When the history is full, Add drops the oldest paragraph, reuses its object for the new text
	/// and invokes onRemove once.
	/// </summary>
	public int paragraphHistory = 50;	// Maximum number of paragraphs kept below the text
	protected char[] mSeparator = new char[] { '\n' };
	/// <summary>
	/// 0 shows the first wrapped lines and 1 the last, since UpdateVisibleText skips this value
	/// times the number of hidden lines.
	/// </summary>
	protected float mScroll = 0f;					// Value between 0 and 1
	/// <summary>
	/// Sum of the wrapped line counts of all paragraphs; only Rebuild sets it.
	/// </summary>
	protected int mTotalLines;						// Total number of lines
	protected BetterList<Paragraph> mParagraphs = new BetterList<Paragraph>();
	/// <summary>
	/// Label size last seen by Update; a difference forces a re-wrap because line breaks depend on
	/// the width.
	/// </summary>
	protected int mLastWidth = 0;
	protected int mLastHeight = 0;
	
	public enum Style
	{
		Text,
		Chat,
	}

	// Paragraph class, stored in the list
	protected class Paragraph { public string text; public string[] lines; }

	/// <summary>
	/// Whether the text list will work right now.
	/// </summary>

	public bool isValid { get { return textLabel != null && textLabel.ambigiousFont != null; } }

	/// <summary>
	/// Scroll value from 0 to 1.
	/// </summary>

	public float scrollValue
	{
		get
		{
			return mScroll;
		}
		// Clamps the value, then does nothing unless the label is usable and the value differs.
		// With a scroll bar the value goes only to the bar, whose change event calls OnScrollBar
		// to store it and redraw, so the bar and the text stay in step.
		set
		{
			value = Mathf.Clamp01(value);

			if (isValid && mScroll != value)
			{
				if (scrollBar != null)
				{
					scrollBar.value = value;
				}
				else
				{
					mScroll = value;
					UpdateVisibleText();
				}
			}
		}
	}
	
	/// <summary>
	/// Height of one line of text.
	/// </summary>

	protected float lineHeight { get { return (textLabel != null) ? (textLabel.fontSize + textLabel.spacingY) : 20f; } }

	/// <summary>
	/// How many lines of text lie beyond what can be displayed at once?
	/// </summary>

	protected int scrollHeight
	{
		get
		{
			if (!isValid) return 0;
			// Example: label height 100 and lineHeight 20 (font size 18, spacing 2) give 5 visible
			// lines, so 12 total lines leave 7 to scroll through.
			int visibleLines = Mathf.FloorToInt(textLabel.height / lineHeight);
			return Mathf.Max(0, mTotalLines - visibleLines);
		}
	}

	/// <summary>
	/// Clear the history.
	/// </summary>
	public void Clear()
	{
		mParagraphs.Clear();
		// Returns the scroll to the newest lines for Chat or to the first lines for Text.
		ResetScrollBar();
		ResetScrollBar();
		UpdateVisibleText();
	}
	

	void Start ()
	{
		// A label is required from here on, because it is used unconditionally below.
		if (textLabel == null)
			textLabel = GetComponentInChildren<UILabel>();

		if (scrollBar != null) EventDelegate.Add(scrollBar.onChange, OnScrollBar);

		// ClampContent makes the label drop text that does not fit its rectangle, while this class
		// chooses which lines to pass it.
		textLabel.overflowMethod = UILabel.Overflow.ClampContent;

		ResetScrollBar();
	}

	private void ResetScrollBar()
	{
		// Chat anchors text at the bottom and starts at the end; Text anchors at the top and
		// starts at the beginning.
		if(style == Style.Chat)
		{
			textLabel.pivot = UIWidget.Pivot.BottomLeft;
			scrollValue = 1;
		}
		else
		{
			textLabel.pivot = UIWidget.Pivot.TopLeft;
			scrollValue = 0;
		}
	}

	void Update ()
	{
		if ( isValid && ( textLabel.width != mLastWidth || textLabel.height != mLastHeight ) )
		{
			mLastWidth = textLabel.width;
			mLastHeight = textLabel.height;
			Rebuild();
		}
	}
	
	/// <summary>
	/// Mouse scroll wheel functionality.
	/// </summary>

	public void OnScroll (float val)
	{
		int height = scrollHeight;

		// Zero hidden lines means everything fits, and the division below is skipped.
		if (height != 0)
		{
			val *= lineHeight;
			// Example: val 0.1, lineHeight 20 and 7 hidden lines lower the scroll by 2 / 7, about
			// 0.29, toward the first lines.
			scrollValue = mScroll - val / height;
		}
	}

	/// <summary>
	/// Drag the history around.
	/// </summary>

	public void OnDrag (Vector2 delta)
	{
		int height = scrollHeight;

		if (height != 0)
		{
			// Converts the vertical drag into lines, then into a fraction of the hidden lines: 40
			// units up with lineHeight 20 and 7 hidden lines raise the scroll by 2 / 7.
			float val = delta.y / lineHeight;
			scrollValue = mScroll + (val / height);
		}
	}

	/// <summary>
	/// UIProgressBar.current is the bar raising the change event.
	/// </summary>
	void OnScrollBar () { mScroll = UIProgressBar.current.value; UpdateVisibleText(); }
	public void Add (string text) { Add(text, true); }

	/// <summary>
	/// Add a new paragraph to the history.
	/// </summary>

	protected void Add (string text, bool updateVisible)
	{
		Paragraph p = null;

		if (mParagraphs.size < paragraphHistory)
		{
			p = new Paragraph();
		}
		else
		{
			p = mParagraphs[0];
			mParagraphs.RemoveAt(0);
			if(onRemove != null)
				onRemove();
		}

		p.text = text;
		mParagraphs.Add(p);
		// Every Add re-wraps the whole history, so its cost grows with paragraphHistory.
		Rebuild();
	}

	/// <summary>
	/// Rebuild the label used for the history.
	/// IMPORTANT: if you add modify the label's text directly, the history will be wiped out!
	/// </summary>

	protected void Rebuild ()
	{
		if (isValid)
		{
			// Copies the label's font and width settings into NGUIText; the huge rect height means
			// lines break by width only and nothing is dropped for height.
			textLabel.UpdateNGUIText();
			NGUIText.rectHeight = 1000000;
			mTotalLines = 0;
			
			for (int i = 0; i < mParagraphs.size; ++i)
			{
				string s;
				Paragraph p = mParagraphs.buffer[i];
				NGUIText.WrapText(p.text, out s);
				p.lines = s.Split(mSeparator);
				mTotalLines += p.lines.Length;
			}

			// Use all the paragraphs to determine the required number of lines
			mTotalLines = 0;
			for (int i = 0, imax = mParagraphs.size; i < imax; ++i) mTotalLines += mParagraphs.buffer[i].lines.Length;

			// Calculate the scroll bar size
			if (scrollBar != null)
			{
				UIScrollBar sb = scrollBar as UIScrollBar;
				// The bar size is the visible fraction: 12 lines with 7 hidden give 1 - 7/12,
				// about 0.42. Only a UIScrollBar has a size; a plain progress bar is left alone.
				if (sb != null) sb.barSize = (mTotalLines != 0) ? 1f - (float)scrollHeight / mTotalLines : 1f;
			}

			UpdateVisibleText();
		}
	}

	/// <summary>
	/// Update the visible text.
	/// </summary>

	protected void UpdateVisibleText ()
	{
		if (isValid)
		{
			if (mTotalLines == 0)
			{
				textLabel.text = "";
				return;
			}

			int visibleLines = Mathf.FloorToInt(textLabel.height / lineHeight);
			int maxScroll = Mathf.Max(0, mTotalLines - visibleLines);

			// RoundToInt fixes the float rounding error problem
			int offset = Mathf.RoundToInt(mScroll * maxScroll);
			if (offset < 0) offset = 0;

			StringBuilder final = new StringBuilder();
			
			// Skips offset lines across paragraph boundaries, then appends up to visibleLines
			// lines joined by newlines; both loops stop once the window is full.
			for (int i = 0, imax = mParagraphs.size; visibleLines > 0 && i < imax; ++i)
			{
				Paragraph p = mParagraphs.buffer[i];

				for (int b = 0, bmax = p.lines.Length; visibleLines > 0 && b < bmax; ++b)
				{
					string lineText = p.lines[b];
					
					if (offset > 0)
					{
						--offset;
					}
					else
					{
						if (final.Length > 0) final.Append("\n");
						final.Append(lineText);
						--visibleLines;
					}
				}
			}

			textLabel.text = final.ToString();
		}
	}
}
