using UnityEngine;

public class Occupiable : MonoBehaviour {

	public ALivingEntity unit {get;set;}
	
	/// <summary>
	/// Occupied only while the unit points back here through usingObject.
	/// </summary>
	public bool isOccupied() {
		return unit!=null && unit.usingObject == this;
	}
	
	public ALivingEntity getOccupant() {
		return isOccupied() ? unit : null;
	}
	
	public void setOccupant(ALivingEntity unit) {
		// Clearing touches usingObject only when it still refers here, so a unit now using another
		// object keeps it.
		if(unit == null){
			//If the current unit is us, set the current unit's usingObject to null.
			if( this.unit != null && this.unit.usingObject == this){
				this.unit.usingObject = null;
			}
		}else{
			unit.usingObject = this;
		}
		this.unit = unit;
	}
}
