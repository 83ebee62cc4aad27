using System;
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

    }
}
