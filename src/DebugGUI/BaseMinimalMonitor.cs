/*
 * Gives monitors a visibility window. In the Minimal state a monitor shows for ten seconds after
 * the last MakeVisible call, in All it always shows, and in any other state it never shows.
 */
using System;

namespace DebugGUI
{
	using UnityEngine;

	public abstract class BaseMinimalMonitor : BaseMonitor
	{
		DateTime m_LastChanged = DateTime.MinValue;
		readonly TimeSpan m_Timeout = TimeSpan.FromSeconds( 10 );

		protected override void OnEnable()
		{
			MakeVisible();
		}

		public override bool GetIsVisible( DebugGUI.States guiState )
		{
			switch ( guiState )
			{
				case DebugGUI.States.Minimal:
					return DateTime.Now < (m_LastChanged + m_Timeout);
				case DebugGUI.States.All:
					return true;
				default:
					return false;
			}
		}

		public void MakeVisible() => m_LastChanged = DateTime.Now;

		protected TimeSpan Timeout => m_Timeout;
	}
}
