/*
 * Counts idle time in five-second ticks and shows an automatic logoff alert each time the count
 * reaches the authorised number of seconds. It then counts again from zero.
 */
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.utils
{
    public class AutoLogOffTimer
    {
        protected Int32 _AuthorisedIdleSeconds;
        protected Int32 _IdleSeconds;
        protected IPageDialogService _PageDialogService;

        public AutoLogOffTimer(int authorisedIdleSeconds, IPageDialogService pageDialogService)
        {
            _AuthorisedIdleSeconds = authorisedIdleSeconds;
            _IdleSeconds = 0;
            _PageDialogService = pageDialogService;
        }

        public async Task Start()
        {
            // Because SetIdle returns true, this timer keeps repeating every five seconds.
            Device.StartTimer(new TimeSpan(0, 0, 5), SetIdle);
        }

        protected virtual bool SetIdle()
        {

            _IdleSeconds += 5;
            // Example: with 30 authorised seconds, the sixth tick reaches 30, which is not below
            // 30, so the alert shows and the count resets.
            bool IsIdleAuthorised = _IdleSeconds < _AuthorisedIdleSeconds;
            if (!IsIdleAuthorised)
            {
                _IdleSeconds = 0;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _PageDialogService.DisplayAlertAsync("DECO AUTO", "DECO AUTO", "ok");
                });
            }
            return true;
        }


        protected virtual async Task TimerEndMethod()
        {
            await _PageDialogService.DisplayAlertAsync("DECO AUTO", "DECO AUTO", "ok");
        }
    }
}
