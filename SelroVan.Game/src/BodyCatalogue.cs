/*
 * A ScriptableObject asset holding an array of CharacterSprite.Body entries.
 */
using UnityEngine;

namespace SelroVan.Game
{
    public class BodyCatalogue : ScriptableObject
    {
        public CharacterSprite.Body[] Bodies;
    }
}
