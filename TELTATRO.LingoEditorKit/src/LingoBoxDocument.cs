/*
 * Keeps one box layout for each distinct settings value, handing back a stored layout when its
 * settings compare equal and otherwise creating, owning and storing a new LingoBoxLayout.
 */
using System;

using TELTATRO;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit
{
	public class LingoBoxDocument : BoxDocument
	{
		public LingoBoxDocument(Mode mode) : base(mode)
		{
		}

		public override BoxLayout GetLayout(BoxLayoutSettings settings)
		{
			foreach (BoxLayout layout in BoxLayouts)
			{
				if (layout.Settings.Equals(settings))
				{
					return layout;
				}
			}
			LingoBoxLayout newLayout = new LingoBoxLayout(this, settings);
			newLayout.Owner = this;
			BoxLayouts.Add(newLayout);
			return newLayout;
		}
	}
}
