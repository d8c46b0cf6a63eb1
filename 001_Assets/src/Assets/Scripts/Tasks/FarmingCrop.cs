// Crops in the order of their seeds (resources 30 to 37)
public enum FarmingCrop {
	Carrot,
	Corn,
	Cotton,
	Flax,
	Potato,
	Pumpkin,
	Turnip,
	Wheat
}
