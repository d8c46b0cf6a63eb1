// Resource indexes of food
public enum FoodResource {
	MEAT = 4
}
