using SelroVan.Game;
using SelroVan.Persistence;
using SelroVan.Rules;
using Mirror;
using System.Runtime.CompilerServices;

namespace SelroVan.Net {
	/// <summary>
	/// Asks the server to create a character with the given values.
	/// </summary>
	public struct CharacterCreateRequest : NetworkMessage {
		public string Name;
		public string Class;
		public string Race;
		public int Sex;
		public string Weapon;
		
		public int KingdomPlusOne; // 0 refers to no kingdom

		/// <summary>
		/// Stores the kingdom shifted up by one so a zero-initialized message means no kingdom;
		/// (Kingdom)(-1) maps to 0, kingdom 2 to 3.
		/// </summary>
		public Kingdom Kingdom {
			get => KingdomPlusOne != 0 ? (Kingdom)(KingdomPlusOne - 1) : Kingdom.None;
			set => KingdomPlusOne = (value == Kingdom.None) ? 0 : ((int)value + 1);
		}
	}
}
