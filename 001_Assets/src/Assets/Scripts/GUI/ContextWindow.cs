/*
 * Draws the small context menu with Unity's immediate-mode GUI every OnGUI pass while in game and
 * the state is not "closed". The window is first kept on screen near windowPos. It then shows
 * patrol-route or design-cancel buttons while designing, a designations toggle and a choice of two
 * camera modes. A left click outside the window or the cancel key closes it. The window height is
 * worked out at the end of each pass from the rows drawn and used on the next pass, so ySize
 * starts at 0.
 */
using UnityEngine;

using Timber_and_Stone;

public class ContextWindow : MonoBehaviour
{
	// The rect for the window.
	
	public Vector2 windowPos;
	
	// Whether the window is closed or not.
	
	public string contextState;
	
	private GUIManager guiMgr;
	private ControlPlayer controller;
	private bool renderLeft;
	private int ySize;
	
	// Initialization...
	
	public void Start ()
	{
		guiMgr = AManager<GUIManager>.getInstance();
		controller = guiMgr.controllerObj.GetComponent<ControlPlayer>();
		
		contextState = "closed";
	}
	
	public void OnGUI ()
	{
		if(guiMgr.inGame)
		{
			RenderWindow();
		}
	}
	
	public void RenderWindow(){
		
		if(contextState == "closed")
		{
			return;
		}
		
		// Pulls the window back on screen. With a 1280-wide screen, x 1200 becomes 1280 - 174 =
		// 1106.
		if(windowPos.x+168+6 > Screen.width)
		{
			windowPos.x = Screen.width - 168 - 6;
		}
		
		if(windowPos.y+212 > Screen.height)
		{
			windowPos.y = Screen.height - 212;
		}
		
		if(windowPos.x+168+6+148 > Screen.width)
		{
			renderLeft = true;
		}
			
		// Uses the height computed by the previous pass.
		Rect window = new Rect(windowPos.x, windowPos.y, 228, ySize);
			
		guiMgr.DrawWindow(window, string.Empty, false, true);
		
		// Flags the mouse as over the GUI; the outside-click check below relies on this.
		if(window.Contains(Event.current.mousePosition))
			guiMgr.mouseInGUI = true;
			
	    // Row counter: patrol buttons use 30-pixel rows and the rest use 22.
	    int offSet = 0;
		
		if(controller.designing)
		{
			if(controller.designType == eDesignType.PATROL)
			{
				// Ends designing without cancelling and stores the finished route with
				// DesignManager.
				if(guiMgr.DrawButton(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*30), window.width-12, 28 ), "Finish Routing"))
				{
					controller.CancelDesigning(false);
					AManager<DesignManager>.getInstance().patrolRoutes.Add(controller.patrolroute);
					contextState = "closed";
				}
				offSet++;
				
				if(guiMgr.DrawButton(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*30), window.width-12, 28 ), "Remove Last Point"))
				{
					// Only sets a flag; ControlPlayer handles removing the point.
					controller.contextCancel = true;
					contextState = "closed";
				}
				offSet++;
				
				if(guiMgr.DrawButton(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*30), window.width-12, 28 ), "Start Over"))
				{
					controller.patrolroute.RemoveRoute();
					controller.StartDesigning(eDesignType.PATROL);
					contextState = "closed";
				}
				offSet++;
				if(guiMgr.DrawButton(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*30), window.width-12, 28 ), "Cancel This Route"))
				{
					controller.patrolroute.RemoveRoute();
					controller.CancelDesigning(true);
					contextState = "closed";
				}
				offSet++;
			}
			else
			{
				if(guiMgr.DrawButton(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*22), window.width-12, 28 ), "Cancel Design"))
				{
					controller.contextCancel = true;
					contextState = "closed";
				}
			}
				
			// Two spacer rows separate the design controls from the settings below.
			offSet+=1;
			
			offSet+=1;
			
		}
		
		bool designShowToggle = AManager<DesignationManager>.getInstance().showingDesignations;
		if(guiMgr.DrawCheckBox(new Rect(window.xMin+4+2, window.yMin+4+2+(offSet*22), window.width-8, 22 ), "Show Designations", ref designShowToggle))
		{
			if(designShowToggle)
			{
				AManager<DesignationManager>.getInstance().contextDesignToggle = true;
				AManager<DesignationManager>.getInstance().ShowDesignations();
			}
			
			else 
			{
				AManager<DesignationManager>.getInstance().contextDesignToggle = false;
				AManager<DesignationManager>.getInstance().HideDesignations();
			}
		}
		
		offSet+=1;
		
		// Camera Preference Controls.
		
		guiMgr.DrawTextLeftWhite(new Rect(window.xMin+6+2, window.y+6+(offSet*22), window.width-16, 22), "Camera:");
		
		offSet+=1;
		
		// SwitchCamera only runs when the clicked mode differs from the current one, so clicking
		// the active option does nothing.
		if(guiMgr.DrawRadioButton(new Rect(window.xMin+4+4, window.y+4+2+(offSet*22), window.width-12, 18), "Fixed RTS", !controller.fullCameraControl))
		{
			if(controller.fullCameraControl)
			{
				controller.SwitchCamera();
			}
		}
		
		offSet+=1;
		
		if(guiMgr.DrawRadioButton(new Rect(window.xMin+4+4, window.y+4+2+(offSet*22), window.width-12, 18), "Full Control", controller.fullCameraControl))
		{
			if(!controller.fullCameraControl)
			{
				controller.SwitchCamera();
			}
		}
		
		if((Input.GetMouseButtonDown(0)) && !guiMgr.mouseInGUI)
		{
			contextState = "closed";
		}
		
		// Resetting input axes stops the same cancel press from also acting elsewhere this frame.
		if(AManager<Options>.getInstance().GetCancelKey())
		{
			contextState = "closed";
			Input.ResetInputAxes();
		}
		
		offSet+=1;
		
		// Height is rows times 22 plus 14 padding. With no design active the rows reach 4, giving
		// 102.
		ySize = (offSet*22)+2+4+2+4+2;
	}
}
