/*
 * Shows one status line per Actor found in every loaded scene, inactive objects included, giving
 * its binding, bound value, state, talking flag and chair. Sync rebuilds each line and records
 * when its text last changed. Draw always shows a line in the All state, and otherwise only within
 * the base class timeout after its last change. The actor list is rebuilt on enable and on each
 * scene load, which also clears the cached lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DebugGUI
{
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class ActorsMonitor : BaseMinimalMonitor
	{
		[SerializeField]
		string m_Title = "Actors";

		protected override void OnEnable()
		{
			base.OnEnable();
			SyncActors();
		}

		public override string Title => m_Title;

		public override void Sync( DebugGUI.States guiState )
		{
			foreach ( var actor in m_Actors )
			{
				if ( actor == null ) continue;

				var headerText = Colour( actor.name, Color.cyan );
				var bindingText = GetBindingName( actor );
				var valueText = GetBindingValueName( actor );
				var stateText = GetState( actor );
				var talkingText = GetTalking( actor );
				var chairText = GetChair( actor );

				var text = $"{headerText}: {bindingText} | {valueText} | {stateText} | {talkingText} | {chairText}";

				// Check if the data has changed
				m_Output.TryGetValue( actor, out var actorInfo );
				// For an actor not yet in the dictionary, TryGetValue yields a default struct with
				// null Text, so the first sync always counts as a change. Any change also restarts
				// the whole monitor's visibility timer through MakeVisible.
				if ( actorInfo.Text != text )
				{
					actorInfo.LastChanged = DateTime.Now;
					actorInfo.Text = text;
					m_Output[actor] = actorInfo;
					MakeVisible();
				}
			}
		}
		public override void Draw( DebugGUI.States guiState )
		{
			// Draw title
			TitleRow( Title );

			// Draw actor details
			if ( !m_Actors.Any() )
				LabelRow( Error( "There are no actors" ) );

			foreach ( var actor in m_Actors )
			{
				// SyncActors collects actors under inactive objects, but they are skipped here, as
				// are actors that have no synced line yet.
				if ( actor == null || !actor.gameObject.activeInHierarchy ||
				     !m_Output.TryGetValue( actor, out var info ) ) continue;

				if ( guiState == DebugGUI.States.All || info.LastChanged + Timeout >= DateTime.Now )
					LabelRow( info.Text );
			}
		}

		public override void OnSceneLoaded( Scene scene, LoadSceneMode mode )
		{
			SyncActors();
		}

		void SyncActors()
		{
			// Load actors
			m_Actors.Clear();

			for ( int i = 0; i < SceneManager.sceneCount; i++ )
			{
				var scene = SceneManager.GetSceneAt( i );
				var rootObjects = scene.GetRootGameObjects();
				foreach ( var rootGameObject in rootObjects )
				{
					m_Actors.AddRange( rootGameObject.GetComponentsInChildren<Actor>( true ) );
				}
			}

			// Reset actor data
			m_Output.Clear();
		}

		string GetBindingName( Actor actor )
		{
			return actor.Binding != null ? "Binding: " + Highlight( actor.BindingName ) : Error( "No binding" );
		}
		string GetBindingValueName( Actor actor )
		{
			if ( actor.Binding is ActorVar actorVar )
				return actorVar.value != null ? "Value: " + Highlight( actorVar.value.name ) : Error( "No binding value" );
			return Error( "No binding value" );
		}
		string GetState( Actor actor )
		{
			var state = Error( "No state" );
			if ( actor.State != null )
			{
				state = actor.State.name;
				// Idle and SittingIdle are shown plainly; any other state name is highlighted so
				// it stands out.
				if ( state != "Idle" && state != "SittingIdle" )
					state = Highlight( state );
			}
			return state;
		}
		string GetTalking( Actor actor )
		{
			return actor.IsTalking ? Highlight( "Talking" ) : "Not talking";
		}
		string GetChair( Actor actor )
		{
			return actor.Chair != null ? $"Chair: {Highlight( actor.Chair.name )}" : "No chair";
		}

		readonly List<Actor> m_Actors = new List<Actor>();
		readonly Dictionary<Actor, ActorInfo> m_Output = new Dictionary<Actor, ActorInfo>();

		struct ActorInfo
		{
			public DateTime LastChanged;
			public string Text;
		}
	}
}
