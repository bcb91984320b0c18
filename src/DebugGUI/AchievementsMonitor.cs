/*
 * Draws a debug panel listing each achievement from the achievements manager, with a button that
 * flips it between achieved and unachieved and a button that resets all of them. With column
 * splitting on, the list wraps into a new column after the number of rows set on the slider.
 */
namespace DebugGUI
{
	using UnityEngine;
	using Achievements;

	public class AchievementsMonitor : BaseMonitor
	{
		public override string Title => "Achievements";
		public override bool IsExclusive => true;

		int m_columnHeight = 20;
		bool m_manyColumns;

		public override void Draw( DebugGUI.States guiState )
		{
			// Draw title
			TitleRow( Title );

			if ( AchievementsManager.Instance == null )
			{
				LabelRow( Error( "No Achievements Manager" ) );
				return;
			}

			var achievements = AchievementsManager.Instance;

			BeginRow();
			if ( Button( "Reset All" ) )
			{
				achievements.SetAllUnachieved();
			}
			EndRow();

			BeginRow();
			m_manyColumns = ToggleButton( "Split Into Columns", m_manyColumns );
			if ( m_manyColumns )
			{
				m_columnHeight = IntSlider( m_columnHeight, 0, 60 );
			}
			EndRow();

			var allAchievements = achievements.AllAchievements;

			// Draw table
			BeginRow();
			{
				BeginColumn();
				var rows = 0;
				foreach ( var achievement in allAchievements )
				{
					if ( achievement == null ) continue;

					var isAchieved = achievements.IsAchieved( achievement );
					if ( ButtonRow( achievement.name,
						      isAchieved ? "Unachieve" : "Achieve",
						      isAchieved ? Color.green : Color.red ) )
					{
						achievements.SetAchieved( achievement, !isAchieved );
					}

					if ( m_manyColumns )
					{
						rows++;
						// With a height of 20, the twentieth button closes the column and the next
						// one opens a fresh column. A height of 0 wraps after every row, because
						// rows is already 1 here.
						if ( rows >= m_columnHeight )
						{
							rows = 0;
							EndColumn();
							BeginColumn();
						}
					}
				}
				EndColumn();
			}
			EndRow();
		}
	}
}
