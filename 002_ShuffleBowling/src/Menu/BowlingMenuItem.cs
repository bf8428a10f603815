/*
 * A menu item that caches integer labels and can recolour itself with the shell's accent colour. A
 * "color" parameter of exactly (1, 0, 1) marks the item as accent-coloured. Prepare and
 * RefreshColor then replace its RGB with BowlingShell.AccentColor and keep its alpha. RefreshColor
 * also recurses through every child, each cast to BowlingMenuItem.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Noodles.Audio;
using Noodles.Collections;
using Noodles;
using Noodles.FengShui;


namespace ShuffleBowling.Menu
{
	public class BowlingMenuItem : MenuItem
	{	
		public BowlingMenuItem()
		{
			IntValue = -1;
		}
		
		public BowlingMenuItem( string name )
			: base( name )
		{
			IntValue = -1;
		}
				
		public void SetTextValue( int value )
		{
			if ( IntValue != value )
			{
				// Each value's string is cached in ints, so repeated calls with the same number
				// reuse one string.
				if ( ints.ContainsKey( value ) )
				{
					text = ints[ value ];
				}
				else
				{
					text = value.ToString();
					ints.Add( value, text );
				}
				// The label is re-measured after the text changes.
				Measure();
			}
		}
		
		public override void SetValue( MenuItemParameter val )
		{
			base.SetValue( val );
			
			if ( val.Name.Equals( "color" ) )
			{
				m_baseColor = color;
				if ( m_baseColor.R == 1.0f && m_baseColor.G == 0.0f && m_baseColor.B == 1.0f )
				{
					IsAccentColor = true;
				}
			}
		}
		
		public void RefreshColor()
		{
			if ( IsAccentColor )
			{
				color = new Color( BowlingShell.AccentColor, color.Alpha );
			}
			
			for ( int c = 0; c < children.Count; ++c )
			{
				( ( BowlingMenuItem )children[ c ] ).RefreshColor();
			}
		}
		
		public override void Prepare()
		{
			base.Prepare();
			
			if ( IsAccentColor )
			{
				color = new Color( BowlingShell.AccentColor, color.Alpha );
			}
		}
		
		public int IntValue;
		public bool IsAccentColor;
		
		private Color m_baseColor;
		private Noodles.Collections.Dictionary< int, string > ints = new Noodles.Collections.Dictionary< int,string >();
	}

}
