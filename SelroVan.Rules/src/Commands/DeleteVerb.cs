/*
 * Runs a two-step confirmation for deleting a player character, with the armed state kept in
 * actor.ConfirmDelete. A bare delete arms it, and a second bare delete reports Deletes. A delete
 * with an argument clears it, and so does any other command passed to Disarm. NPCs and a null
 * actor get the default result with no message.
 */
using System;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    public static class DeleteVerb
    {
        public const string Armed =
            "Type delete again to confirm this command.\n" +
            "WARNING: this command is irreversible.\n" +
            "Typing delete with an argument, or any other command, will undo delete status.";

        public const string StatusRemoved = "Delete status removed.";
        public const string NoArgument = "Just type delete. No argument.";

        /// <summary>
        /// The default result has no Said text and Deletes false. Callers act only on Deletes.
        /// </summary>
        public static DeleteResult Delete(Character actor, string argument)
        {
            DeleteResult result = default(DeleteResult);
            if (actor == null || actor.IsNpc) { return result; }

            bool hasArgument = !string.IsNullOrWhiteSpace(argument);

            if (actor.ConfirmDelete)
            {
                if (hasArgument)
                {
                    actor.ConfirmDelete = false;
                    result.Said = StatusRemoved;
                    return result;
                }

                // The flag is cleared even on success, so any later deletion has to be armed
                // again.
                actor.ConfirmDelete = false;
                result.Deletes = true;
                return result;
            }

            if (hasArgument)
            {
                result.Said = NoArgument;
                return result;
            }

            actor.ConfirmDelete = true;
            result.Said = Armed;
            return result;
        }

        /// <summary>
        /// Returns null when nothing changed: no actor, an NPC, not armed, or the command is delete
        /// itself. The name test ignores case, so "DELETE" also leaves the flag for Delete to
        /// handle.
        /// </summary>
        public static string Disarm(Character actor, string commandName)
        {
            if (actor == null || actor.IsNpc) { return null; }
            if (!actor.ConfirmDelete) { return null; }

            if (string.Equals(commandName, "delete", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            actor.ConfirmDelete = false;
            return StatusRemoved;
        }
    }
}
