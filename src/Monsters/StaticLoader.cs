//-------------------------------------------------------------------------
namespace Explosive.Monsters
{
	using static Explosive.Monsters.Boss3;

    //-----------------------------------------------------
    //	Class StaticLoader
    //-----------------------------------------------------
	public class StaticLoader
	{
		///<summary>
        /// Preload monster data
        /// This loads every texture/sprite data for every monster.
        /// This way it doesn't need to be reloaded on every new level
        /// inside the same episode
        ///</summary>
        public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
		{			
			// Every Load here must run before any of these monsters is constructed, because they
			// read static textures.
			Monster.Load(content);
			WalkingMonster.Load(content);
			Worm.Load(content);
			Drake.Load(content);
			RedDrake.Load(content);
			Flamer.Load(content);
			Volcano.Load(content);
			Cloud.Load(content);
			Frog.Load(content);
			Spider.Load(content);
			Snoman.Load(content);
			Windwaker.Load(content);
			Bomber.Load(content);
			Tuff.Load(content);
			BomberTuff.Load(content);
			Mosquito.Load(content);
			BotTuff.Load(content);
			YoyoMec.Load(content);
			PropMec.Load(content);
			RoofPatrolMec.Load(content);
			MissileTurretMec.Load(content);
			Boss1.Load(content);
			Boss2.Load(content);
			Boss3.Load(content);
			Boss4.Load(content);
			Boss5.Load(content);
			MonsterGenerator.Load(content);
		}	

		///<summary>
        /// Is it fire?
        ///</summary>
        public static bool IsFireObject(GameObject obj)
		{
			// Used to tell fire projectiles apart from other objects.
			return
				(obj is LittleFlame) ||
				(obj is FireBallBig) ||
				(obj is FireBallLittleFlame)||
				(obj is RedDrake.RedDrakeBall);
		}
	}
}
