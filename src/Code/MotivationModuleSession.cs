/*
 * Module session type; it adds no fields beyond the base class.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Motivation
{
    public class MotivationModuleSession : EverestModuleSession
    {
        public MotivationModuleSession()
        {
        }
    }
}
