/*
 * Declares three ordered quality levels: Low is 0, Medium 1 and High 2.
 */
namespace LibNoise.Unity {
    public enum QualityMode {
        Low,
        Medium,
        High
    }
}
