namespace SG
{

    public enum PoolInflationType
    {
        /// <summary>
        /// Add one instance to the pool.
        /// </summary>
        INCREMENT = 0,

        /// <summary>
        /// Double the size of the pool with new instances.
        /// </summary>
        DOUBLE = 1
    }

}
