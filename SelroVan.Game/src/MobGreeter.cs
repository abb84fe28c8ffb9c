using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Npc;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Runs greeting programs when someone steps into a room.
    ///
    /// A player arrives: every living mobile who shares the room and has
    /// programs fires its greet program on the player if it can see them,
    /// and its greet-all program otherwise.
    ///
    /// A mobile arrives: its own entry program fires.
    ///
    /// A player leaves by a side of a room: every living mobile in that
    /// room with programs fires its exit program for that side if it can
    /// see them, and its exit-all program otherwise.
    /// </summary>
    [AddComponentMenu("SelroVan/Mob Greeter")]
    public class MobGreeter : MonoBehaviour
    {
        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled or destroyed
        /// greeter from still hearing a static event, and from greeting twice after re-enabling.
        /// </summary>
        private void OnEnable() { RoomTransitions.Entered += Greet; RoomTransitions.Left += Farewell; }
        private void OnDisable() { RoomTransitions.Entered -= Greet; RoomTransitions.Left -= Farewell; }

        private static void Greet(Character arriving, int room)
        {
            // A dead or missing arrival greets no one and fires nothing.
            if (arriving is null || !arriving.IsAlive)
            {
                return;
            }

            // A mobile came through a doorway: it runs its own entry program.
            if (arriving.IsNpc)
            {
                MobProgService.Fire(arriving, MobTrigger.Entry, null);
                return;
            }

            // Only mobiles in the same room as the arriving player are greeted; a mobile whose
            // position lies outside every room is skipped.
            foreach (Character mob in CharacterRegistry.Living)
            {
                if (mob is null || !mob.IsNpc || !mob.IsAlive ||
                    !MobProgLibrary.Has(mob.MobVnum))
                {
                    continue;
                }
                if (!WorldRooms.TryRoomAt(mob.X, mob.Y, out int others)
                    || others != room)
                {
                    continue;
                }
                // Greet fires only for a mobile that both hears speech and can see the player; any
                // other mobile falls back to greet-all.
                if (MobTriggers.HearsSpeech(mob) && Visible(mob, arriving))
                {
                    MobProgService.Fire(mob, MobTrigger.Greet, arriving);
                }
                else
                {
                    MobProgService.Fire(mob, MobTrigger.GreetAll, arriving);
                }
            }
        }

        /// <summary>A player left one room for another: the exit programs of the room left.</summary>
        private static void Farewell(Character leaving, int from, int to)
        {
            // Only a player leaving by one of the room's exits sets off exit programs; the side
            // is the exit's door number, which the program's figure names.
            if (leaving is null || leaving.IsNpc || !WorldRooms.TryDescribe(from, out RoomData left))
            {
                return;
            }
            int side = System.Array.FindIndex(left.Exits, exit => exit != null && exit.ToVnum == to);
            if (side < 0)
            {
                return;
            }

            foreach (Character mob in CharacterRegistry.Living)
            {
                if (mob is null || !mob.IsNpc || !MobProgLibrary.Has(mob.MobVnum))
                {
                    continue;
                }
                if (!WorldRooms.TryRoomAt(mob.X, mob.Y, out int others) || others != from)
                {
                    continue;
                }
                // As with greeting, the exit program needs a mobile at its post that sees the
                // player; the exit-all program is tried whenever that one did not run.
                if (!(MobTriggers.HearsSpeech(mob) && Visible(mob, leaving)
                      && MobProgService.Fire(mob, MobTrigger.Exit, leaving, amount: side)))
                {
                    MobProgService.Fire(mob, MobTrigger.ExitAll, leaving, amount: side);
                }
            }
        }

        /// <summary>Whether the mobile can see the newcomer.</summary>
        private static bool Visible(Character mob, Character arriving)
            => Visibility.CanSee(mob, arriving);
    }
}
