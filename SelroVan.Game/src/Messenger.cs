using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Messaging;

namespace SelroVan.Game
{
    /// <summary>
    /// Delivers a character's messages to wherever that character is being
    /// driven from. NPCs are not driven from anywhere, so their messages are
    /// quietly discarded rather than queued for someone who will never read them.
    /// </summary>
    public static class Messenger
    {
        public static void Send(Character to, GameMessage message)
        {
            // Messages to NPCs and to null are dropped without error.
            if (to == null || to.IsNpc)
            {
                return;
            }

            CharacterView view = CharacterRegistry.ViewFor(to);
            // A character with no view or no live connection is offline; its message is dropped,
            // not queued.
            if (view == null || view.connectionToClient == null)
            {
                return;
            }

            view.connectionToClient.Send(new GameMessageEvent
            {
                Channel = (int)message.Channel,
                Kind = (int)message.Kind,
                Text = message.Text,
            });
        }

        public static void Send(IEnumerable<AddressedMessage> messages)
        {
            if (messages == null)
            {
                return;
            }
            // Each message is delivered on its own, so one undeliverable recipient does not stop
            // the rest.
            foreach (AddressedMessage addressed in messages)
            {
                Send(addressed.To, addressed.Message);
            }
        }

        /// <summary>
        /// Delivers a say over a Kingdom channel to every online player who
        /// can hear it, each line naming the speaker as that listener knows them.
        /// </summary>
        public static void SayOnKingdomChannel(
            Character speaker, Kingdom channel, string text)
        {
            // A character who may not speak does not get to say anything.
            if (ChatRouting.CanSpeak(speaker) == false
                || string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // The "just a you" channel (no kingdom) is direct-say only; no /chat to it.
            if (channel == Kingdom.None)
            {
                return;
            }
            CharacterView speakerView = CharacterRegistry.ViewFor(speaker);
            // The speaker is also a listener if it can hear the channel, so it sees its own line.
            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null)
                {
                    continue;
                }
                if (ChatRouting.CanHear(view.Character, channel)
                    == false)
                {
                    continue;
                }
                // The name is worked out per listener, so two listeners may see different names
                // for the same speaker.
                string shown = ChatRouting.SpeakerNameFor(
                    view.Character, speaker);
                Send(view.Character, new GameMessage(
                    MessageChannel.Communication,
                    MessageKind.Chat,
                    shown + ": " + text));
                // The words also rise over the speaker's head on each listener's screen.
                if (speakerView != null && view.connectionToClient != null)
                {
                    view.connectionToClient.Send(new SpeechEvent
                    {
                        Speaker = speakerView.netId,
                        Kind = (int)SpeechKind.Say,
                        Text = text,
                    });
                }
            }
        }
    }
}
