/*
 * Event data carrying an ESplashScreenResult, set by the constructor and readable or replaceable
 * later through Result.
 */
namespace Pelvotra.M1.Win.Client
{
    public class SplashScreenWorkCompleteEventArgs
    {
        private ESplashScreenResult eResult;

        public ESplashScreenResult Result
        {
            get { return eResult; }
            set { eResult = value; }
        }

        public SplashScreenWorkCompleteEventArgs(ESplashScreenResult esp)
        {
            eResult = esp;
        }
    }
}
