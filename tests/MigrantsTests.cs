using System;
using System.Collections.Generic;
using Xunit;

[Collection("Game")]
public class MigrantsTests
{
	// A new game with a road from the settlement over the hill to the east edge, a hall beside it, at double speed.
	static InProcessGame Settled(params string[] scripts)
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "migrants-road.txt");
		game.Play(scripts);
		game.Play("mouse 1231 61", "click 1231 61");
		dynamic design = game.Manager("DesignManager");
		Assert.True(design.edgeRoadEast && design.edgeRoads.Count > 0, "the road reaches the map's edge");
		return game;
	}

	// Brings the clock to each next hour until TimeManager's own hourly checks bring a new visitor with the tag;
	// with food, the Food to the migrants' rule first, (settlers + 1) x 30 after the hour's spoilage.
	// The invasions' clock stands still meanwhile: the days of hours brought in seconds would pile up an invasion a day that kills settlers and visitors.
	static dynamic Visitor(InProcessGame game, string tag, bool food)
	{
		dynamic units = game.Manager("UnitManager"), time = game.Manager("TimeManager"), stores = game.Manager("ResourceManager");
		// Visitors already present are ignored, so only a new arrival is returned.
		var earlier = new List<object>(units.visitors);
		for (int hours = 0; hours < 1000; hours++)
		{
			foreach (dynamic visitor in units.visitors)
				if (visitor != null && visitor.tag == tag && !earlier.Contains(visitor))
					return visitor;
			// With six live settlers, 7 × 31 = 217 Food is kept in the stores before each hour.
			int rule = (units.LiveUnitCount() + 1) * 31;
			if (food && stores.materials[4] < rule)
				stores.AddResource(4, rule - stores.materials[4]);
			time.nextAttackHour++;
			// Just below the next hour, so the two frames cross it: at hour 10, time becomes
			// 10.9999.
			time.time = time.hour + 0.9999f;
			game.Play("frames 2");
		}
		throw new Exception("no " + tag + " came");
	}

	static Type GameType(InProcessGame game, string name)
	{
		return ((object)game.Manager("UnitManager")).GetType().Assembly.GetType(name);
	}

	[Fact]
	public void MigrantsComeByTheEdgeRoadToTheHallOneIsAcceptedTheDeniedOneLeavesByTheRoad()
	{
		var game = Settled();
		dynamic units = game.Manager("UnitManager"), gui = game.Manager("GUIManager");
		bool accepted = false, denied = false;
		for (int migrants = 0; migrants < 4 && !denied; migrants++)
		{
			dynamic migrant = Visitor(game, "ControllableUnit", true);
			// Waits until the migrant window opens or the migrant is gone; if he is gone, the next
			// one is awaited.
			game.Until(() => gui.migrant != null || migrant == null, 600);
			if (gui.migrant == null)
				continue;
			string name = gui.migrant.unitName;
			Assert.Contains("A new migrant wishes to join your settlement!", game.Play("screen"));
			if (!accepted)
			{
				Assert.Contains(name + " is accepted into Oakvale.", game.Play("mouse 500 454", "click 500 454", "frames 2", "screen"));
				Assert.Equal(7, (int)units.LiveUnitCount());
				// The accepted migrant is the seventh row of playerUnits.
				Assert.Equal(name, (string)units.playerUnits[6].unitName);
				accepted = true;
				continue;
			}
			Assert.Contains(name + " was denied migration to Oakvale.", game.Play("mouse 770 454", "click 770 454", "frames 2", "screen"));
			float x = 0;
			// x keeps the migrant's last position before he is removed; beyond 24.5 is the east
			// edge.
			game.Until(() => { if (migrant == null) return true; x = migrant.position.x; return false; }, 600);
			Assert.False(units.visitors.Contains(migrant), name + " has left");
			Assert.True(x > 24.5f, name + " walked to the map's edge before leaving");
			Assert.Equal(7, (int)units.LiveUnitCount());
			denied = true;
		}
		Assert.True(denied, "one migrant accepted, one denied");
		game.Unload();
	}

	[Fact]
	public void AMerchantComesByTheEdgeRoadToTheHallAndTheTraderSellsAndBuys()
	{
		var game = Settled("migrants-trader.txt");
		dynamic units = game.Manager("UnitManager"), gui = game.Manager("GUIManager"), stores = game.Manager("ResourceManager");
		dynamic hall = game.Manager("DesignManager").hallZone.GetComponent(GameType(game, "HallDesignation"));
		dynamic down = GameType(game, "Timber_and_Stone.Vector3i").GetField("down").GetValue(null);
		bool sold = false, bought = false;
		// What a merchant offers rests on the game's random rolls, and he buys from the Trader before he can pay for his goods: merchants come until he has done both
		for (int merchants = 0; merchants < 10 && !(sold && bought); merchants++)
		{
			dynamic merchant = Visitor(game, "Merchant", false);
			dynamic entity = merchant.GetComponent(GameType(game, "HumanEntity"));
			Assert.True(merchant.position.x > 24.5f, "the merchant comes at the road's edge");
			Func<bool> trading = () => gui.merchantTrade != null || merchant == null || ((string)entity.getWhatImDoing()).Contains("Leaving");
			// Each offer is taken in turn until the merchant offers nothing more or leaves.
			for (game.Until(trading, 200); gui.merchantTrade != null; game.Until(trading, 200))
			{
				Assert.True(hall.Contains(entity.coordinate + down), "the merchant trades in the hall");
				dynamic trade = gui.merchantTrade;
				int index = trade.resource.index, amount = trade.amount, coin = trade.value, goods = stores.materials[index], coins = stores.materials[55];
				Assert.Contains("The merchant is willing to " + (trade.playerSell ? "buy " : "sell ") + amount + " " + trade.resource.name + " for " + coin + " coin.", game.Play("screen"));
				game.Play("mouse 561 310", "click 561 310", "frames 2");
				// A sale takes amount from the stores and adds coin; a purchase does the reverse.
				Assert.Equal(goods + (trade.playerSell ? -amount : amount), (int)stores.materials[index]);
				Assert.Equal(coins + (trade.playerSell ? coin : -coin), (int)stores.materials[55]);
				sold |= trade.playerSell;
				bought |= !trade.playerSell;
			}
		}
		Assert.True(sold && bought, "the Trader sold one item and bought another");
		game.Unload();
	}
}
