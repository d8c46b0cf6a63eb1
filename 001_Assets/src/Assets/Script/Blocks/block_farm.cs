/*
 * Defines farm land and crop blocks whose identity comes from the block ID: IDs 41 to 56 pair up
 * as half- and full-grown stages of eight crops, each pair sharing one display name, while 40 is
 * tilled land. renderBlock picks and instantiates a crop prefab only when no model exists yet,
 * then hands the model to the base renderer. getTextures builds one mud texture group from nine
 * sets of four textures on first use.
 */
using System;
using UnityEngine;
using Timber_and_Stone.Texture;

namespace Timber_and_Stone.Blocks {
	public class BlockFarm : ATransitionSolidBlock {

		public BlockFarm( ushort id ) : base( id ) { }
		
		/// <summary>
		/// The model is passed by reference, so the instance created here goes back to the caller
		/// and is reused on later calls, which skip the switch.
		/// </summary>
		public override BlockRenderCords renderBlock( Timber_and_Stone.API.IBlock block, ref Transform model ) {
			if ( model == null ) {	// If the model hasn't been loaded, load the proper one
				Transform prefab = null;
				// Odd IDs select half-grown prefabs and even IDs full-grown ones; for example 47
				// gives halfPumpkin and 48 gives fullPumpkin.
				switch ( this.getID() ) {
					case 41:
						prefab = AManager<AssetManager>.getInstance().halfWheat;
						break;
					case 42:
						prefab = AManager<AssetManager>.getInstance().fullWheat;
						break;
					case 43:
						prefab = AManager<AssetManager>.getInstance().halfPotato;
						break;
					case 44:
						prefab = AManager<AssetManager>.getInstance().fullPotato;
						break;
					case 45:
						prefab = AManager<AssetManager>.getInstance().halfTurnip;
						break;
					case 46:
						prefab = AManager<AssetManager>.getInstance().fullTurnip;
						break;
					case 47:
						prefab = AManager<AssetManager>.getInstance().halfPumpkin;
						break;
					case 48:
						prefab = AManager<AssetManager>.getInstance().fullPumpkin;
						break;
					case 49:
						prefab = AManager<AssetManager>.getInstance().halfFlax;
						break;
					case 50:
						prefab = AManager<AssetManager>.getInstance().fullFlax;
						break;
					case 51:
						prefab = AManager<AssetManager>.getInstance().halfCarrot;
						break;
					case 52:
						prefab = AManager<AssetManager>.getInstance().fullCarrot;
						break;
					case 53:
						prefab = AManager<AssetManager>.getInstance().halfCorn;
						break;
					case 54:
						prefab = AManager<AssetManager>.getInstance().fullCorn;
						break;
					case 55:
						prefab = AManager<AssetManager>.getInstance().halfCotton;
						break;
					case 56:
						prefab = AManager<AssetManager>.getInstance().fullCotton;
						break;
				}
				// IDs without a case, such as 40, leave prefab null and get an empty GameObject.
				// The same happens when the chosen prefab field is unset. Either way model is
				// non-null, so the base call below receives a usable transform.
				if ( prefab == null ) {
					model = new GameObject().transform;
				} else {
					model = ( GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity ) as Transform );
					// The integer overload of Random.Range excludes its upper bound, so each crop
					// is turned by a whole-degree angle from 0 to 359 to vary neighbouring plants.
					model.Rotate( new Vector3( 0, UnityEngine.Random.Range( 0, 360 ), 0 ) );
				}
			}
			return base.renderBlock( block, ref model );
		}

		/// <summary>
		/// Names repeat for each half/full pair; IDs outside 40–56 fall through to an empty string.
		/// </summary>
		public override string getName() {
			switch ( this.getID() ) {
				case 40:
					return "Tilled Land";
				case 41:
					return "Wheat Crop";
				case 42:
					return "Wheat Crop";
				case 43:
					return "Potato Crop";
				case 44:
					return "Potato Crop";
				case 45:
					return "Turnip Crop";
				case 46:
					return "Turnip Crop";
				case 47:
					return "Pumpkin Crop";
				case 48:
					return "Pumpkin Crop";
				case 49:
					return "Flax Crop";
				case 50:
					return "Flax Crop";
				case 51:
					return "Carrot Crop";
				case 52:
					return "Carrot Crop";
				case 53:
					return "Corn Crop";
				case 54:
					return "Corn Crop";
				case 55:
					return "Cotton Crop";
				case 56:
					return "Cotton Crop";
				default:
					return string.Empty;
			}
		}

		public override float getFlamability() { return 0.6f; }

		private ATextureGroup tex;
		public override ATextureGroup getTextures() {
			if ( tex == null ) {
				// Built once per instance; the nine string arrays each hold four variant paths
				// (farm, then A to H), and the group is named farm with priority 92.5.
				tex = new TextureGroupTest(
					new string[] {
					"vanilla/farm-mud/farm0", "vanilla/farm-mud/farm1", "vanilla/farm-mud/farm2", "vanilla/farm-mud/farm3"
				},
					new string[] {
					"vanilla/farm-mud/farmA0", "vanilla/farm-mud/farmA1", "vanilla/farm-mud/farmA2", "vanilla/farm-mud/farmA3"
				},
					new string[] {
					"vanilla/farm-mud/farmB0", "vanilla/farm-mud/farmB1", "vanilla/farm-mud/farmB2", "vanilla/farm-mud/farmB3"
				},
					new string[] {
					"vanilla/farm-mud/farmC0", "vanilla/farm-mud/farmC1", "vanilla/farm-mud/farmC2", "vanilla/farm-mud/farmC3"
				},
					new string[] {
					"vanilla/farm-mud/farmD0", "vanilla/farm-mud/farmD1", "vanilla/farm-mud/farmD2", "vanilla/farm-mud/farmD3"
				},
					new string[] {
					"vanilla/farm-mud/farmE0", "vanilla/farm-mud/farmE1", "vanilla/farm-mud/farmE2", "vanilla/farm-mud/farmE3"
				},
					new string[] {
					"vanilla/farm-mud/farmF0", "vanilla/farm-mud/farmF1", "vanilla/farm-mud/farmF2", "vanilla/farm-mud/farmF3"
				},
					new string[] {
					"vanilla/farm-mud/farmG0", "vanilla/farm-mud/farmG1", "vanilla/farm-mud/farmG2", "vanilla/farm-mud/farmG3"
				},
					new string[] {
					"vanilla/farm-mud/farmH0", "vanilla/farm-mud/farmH1", "vanilla/farm-mud/farmH2", "vanilla/farm-mud/farmH3"
				}
					) {
					name = "farm", priority = 92.5f
				};
			}
			return tex;
		}

	}
}
