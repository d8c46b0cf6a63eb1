// The test's plugin: enabled, it registers with the game's events and logs from its handlers, declared out of priority order.
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using UnityEngine;

public class Plugin : CSharpPlugin, IEventListener
{
	public override void OnEnable()
	{
		// Without this registration neither handler below is called.
		EventManager.getInstance().Register(this);
		Debug.Log("plugin enabled");
	}

	/// <summary>
	/// High is declared before Low, yet the test expects Low's line first for each block set.
	/// </summary>
	[EventHandler(Priority.High)]
	public void High(EventBlockSet evt)
	{
		Debug.Log("plugin High " + evt.newBlock.getName());
	}

	[EventHandler(Priority.Low)]
	public void Low(EventBlockSet evt)
	{
		Debug.Log("plugin Low " + evt.newBlock.getName());
	}
}
