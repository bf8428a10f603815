// Stands in for Microsoft.Xna.Framework.GamerServices.GamerServicesComponent and
// GameUpdateRequiredException (XNA 4.0): the component that runs the Xbox LIVE service. There is
// no LIVE service here; the component starts without error and nobody ever signs in, so the
// game's own offline paths run.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
            // The Guide's keyboard prompt reads typing from this game's window.
            Guide.m_game = game;
        }
    }

    // Never thrown here: no title update can be required without the service.
    public class GameUpdateRequiredException : Exception
    {
    }
}
