namespace Timber_and_Stone.API.Event
{
    public abstract class AEvent
    {
        /**
         * Helper array of priority locations where we can cast them.
         * Avoids creating many new objects
         */
        public static readonly Priority[] priorityPre =
        {
            Priority.Lowest,
            Priority.Low,
            Priority.Normal,
            Priority.High,
            Priority.Highest
        };

        public static readonly Priority[] priorityPost =
        {
            Priority.Monitor
        };


        public Result result;


        /// <summary>
        /// Gives false and sets o to null when this event is not a T.
        /// </summary>
        public bool Cast<T>(out T o) where T : AEvent
        {
            o = this as T;
            return o != null;
        }
    }
}
