/*
 * Declares the Adjust SDK surface: starting from an AdjustConfig, tracking events, pause and
 * resume hooks, and enabled and offline switches.
 */
namespace com.adjust.sdk
{
    public interface IAdjust
    {
        bool isEnabled();

        void onPause();

        void onResume();

        void setEnabled(bool enabled);

        void setOfflineMode(bool enabled);

        void start(AdjustConfig adjustConfig);

        void trackEvent(AdjustEvent adjustEvent);
    }
}
