using SelroVan.Rules.Tables;

namespace SelroVan.Game
{
    // One weapon class's placement on the character sprite: how far its
    // frame tilts, how far it is shifted, and whether it is drawn in front
    // of the body.
    public readonly struct SheathPose
    {
        /// <summary>No placement.</summary>
        public static readonly SheathPose Default = new SheathPose(0f, 0f);

        /// <summary>Degrees the weapon frame rotates, on the side the
        /// figure faces.</summary>
        public readonly float Tilt;

        /// <summary>How far the weapon is shifted from the frame's pivot.</summary>
        public readonly float Out;

        /// <summary>Whether the weapon is drawn in front of the body.</summary>
        public readonly bool InFront;

        public SheathPose(float tilt, float @out, bool inFront = false)
        {
            Tilt = tilt;
            Out = @out;
            InFront = inFront;
        }

        // The placements by weapon class.
        public static SheathPose For(WeaponClass weaponClass)
        {
            // Unlisted weapon classes fall back to the sword placement.
            switch (weaponClass)
            {
                case WeaponClass.Sword:
                case WeaponClass.Mace:
                case WeaponClass.Axe:
                case WeaponClass.Flail:
                    return new SheathPose(15f, 0f);
                case WeaponClass.Dagger:
                    return new SheathPose(-5f, 0.2f, true);
                case WeaponClass.Whip:
                    return new SheathPose(20f, -0.1f);
                case WeaponClass.Spear:
                case WeaponClass.Polearm:
                    // Tilts above 90 degrees turn long hafted weapons nearly across the figure,
                    // rather than hanging them.
                    return new SheathPose(115f, -0.15f);
                case WeaponClass.Staff:
                    return new SheathPose(100f, -0.1f);
                default:
                    return new SheathPose(15f, 0f);
            }
        }

        /// <summary>Which side of the cell a weapon's grip is on: 1 for the
        /// right half, -1 for the left.</summary>
        public static float SideOf(float gripX, float cellWidth)
            => gripX >= cellWidth * 0.5f ? 1f : -1f;

        /// <summary>Which way the tilt turns: 1 past 90 degrees, -1 at or
        /// below it.</summary>
        public static float TiltSignFor(float rigAngleDegrees)
            => rigAngleDegrees > 90f ? 1f : -1f;

        /// <summary>Where a weapon's frame rotates to: the rig angle turned
        /// through the pose's tilt.</summary>
        public static float AngleFor(SheathPose pose, float rigAngleDegrees)
            => rigAngleDegrees + TiltSignFor(rigAngleDegrees) * pose.Tilt;
    }
}
