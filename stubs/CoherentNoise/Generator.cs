namespace CoherentNoise { public abstract class Generator { } }
