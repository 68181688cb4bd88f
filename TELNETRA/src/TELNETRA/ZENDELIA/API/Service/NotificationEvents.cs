/*
 * Keeps one lazily created shared object whose two public delegate fields let callers reach the
 * same UpdateRecieved and SendUpdate handlers through Instance.
 */
namespace TELNETRA.ZENDELIA.API.Service
{
    public class NotificationEvents
    {
        private static NotificationEvents _instance;
        public UpdateRecievedHandler UpdateRecieved;
        public SendUpdateHandler SendUpdate;

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private NotificationEvents()
        {
        }

        public static NotificationEvents Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new NotificationEvents();
                }
                return _instance;
            }
        }
    }
}
