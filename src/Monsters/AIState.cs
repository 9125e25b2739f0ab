using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters
{
	//---------------------------------------------------
	//	AIState
	//---------------------------------------------------
	public class AIState
	{
		/// <summary>
		/// Label for this state; the base class does not use it.
		/// </summary>
		public string Name;
		///<summary>
        /// AIState constructor 
        ///</summary>
        public AIState(string name)
		{
			Name = name;
		}

		///<summary>
        /// Update routine
        ///</summary>
        public virtual void Update(float dt) { }

        ///<summary>
        /// Called when the state is entered
        ///</summary>
        public virtual void OnEnter() { }
        ///<summary>
        /// Called when the state is left
        ///</summary>
        public virtual void OnExit() { }
	}
}
