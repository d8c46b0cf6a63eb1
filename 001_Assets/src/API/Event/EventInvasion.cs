/*
 * Event with three public integers, set from the constructor in this order: enemy type, enemy
 * count, side.
 */
using System.Runtime.InteropServices;


namespace Timber_and_Stone.API.Event
{
	[Guid("62551466-F204-4F6D-ADBC-014F0FA1B82D")]
	public class EventInvasion : AEvent
	{
		public int enemyType;

		public int enemyCount;

		public int side;

		public EventInvasion(int type, int count, int side)
		{
			this.enemyType = type;
			this.enemyCount = count;
			this.side = side;
		}
	}
}
