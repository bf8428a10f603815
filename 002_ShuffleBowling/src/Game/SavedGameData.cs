/*
 * Holds a saved game for XML serialization: prop states, key-value pairs, a name and the game
 * state. The constructor supplies empty, non-null lists and an empty name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Noodles;
using Noodles.Collections;
using Noodles.N3D;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Game
{
	// Saved game data
	[XmlRoot]
	public class SavedGameData
	{
		public System.Collections.Generic.List<PropState> Props;
		public System.Collections.Generic.List<KeyValue> Values;
		public String Name;
		public GameState State;
		
		public SavedGameData()
		{
			Name = "";
			
			Props = new System.Collections.Generic.List<PropState>();
			Values = new System.Collections.Generic.List<KeyValue>();
		}
	}
}
