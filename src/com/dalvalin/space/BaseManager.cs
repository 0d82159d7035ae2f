/*
 * Base for managers with an Init/Deinit lifecycle. Init sets the flag that IsInitialized reports
 * and Deinit clears it, while Update, FixedUpdate and OnApplicationPause are empty hooks for
 * subclasses.
 */
namespace com.dalvalin.space
{
    public class BaseManager
    {
        protected bool mInitialized = false;
        
        /// <summary>
        /// Overrides must call this base version, or IsInitialized stays false.
        /// </summary>
        public virtual void Init()
        {
            mInitialized = true;
        }

        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void Deinit()
        {
            mInitialized = false;
        }

        public virtual bool IsInitialized()
        {
            return mInitialized;
        }

        public virtual void OnApplicationPause(bool pauseStatus)
        {
            
        }
    }
}
