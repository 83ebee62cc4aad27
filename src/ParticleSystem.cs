using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class ParticleSystem
    {
        public enum ParticleTypes
        {
            Boulders, CheckPoint, CritterParticles, Crystal_Blue, Crystal_Green, Crystal_Red, Explosion, FireProjectile,
            GreenBlob, Heart, Item, MetalPieces, ObjectAppear, PlayerFire, PlayerRocket, PortalParticles, ShooterEmission,
            SnowFlakes, Sparks, SpecialWorld, SpeedArrow, SpeedBoost, SpeedTrail, Splash, StompRings, Sucker, ToggleCircle,
            Torch_Explosion,
        }

        public static Random sRandom = new Random();

        public Texture2D[] mTextures = new Texture2D[24];

        ContentManager mContent;

        public ParticleSystem(ContentManager content)
        {
            mContent = content;
        }

        public void Init(MainGame game, GraphicsDevice device)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public void CreateParticleSystem(ParticleTypes type, Vector3 pos, Vector3 rot, float size, Vector3 centerPos, float scale,
                                         int variant, object owner, int levelNo, bool inverted = false)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public void ResetParticles()
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public void Update(float time)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public void Draw(Render render)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public void Draw2D(Render render)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }
    }
}
