/*
 * Two trigger actions for XAML. One keeps an Entry's text numeric by restoring the last accepted
 * value, and the other flips a password-visibility flag on each button tap and reports the change
 * through PropertyChanged.
 */
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.triggers {
    public class NumericTrigger : TriggerAction<Entry> {
        /// <summary>
        /// Last accepted text; it starts empty, so a bad first entry clears the box.
        /// </summary>
        private string _prevValue = string.Empty;
        protected override void Invoke(Entry entry) {
            bool ok = decimal.TryParse(entry.Text, out decimal res);
            // Blank text is accepted even though it fails to parse. For example, "12" is kept,
            // while "12a" is rejected and reverts to "12".
            if (!string.IsNullOrWhiteSpace(entry.Text) && !ok) {
                entry.Text = _prevValue;
                return;
            }
            _prevValue = entry.Text;
        }
    }

    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, System.ComponentModel.INotifyPropertyChanged {
        private bool _hidePassword = true;
        public bool HidePassword {
            get => _hidePassword;
            set {
                if (_hidePassword != value) {
                    _hidePassword = value;
                    // Raised only when the value actually changes.
                    this.PropertyChanged?.Invoke(this,new System.ComponentModel.PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }

        protected override void Invoke(ImageButton sender) {
            HidePassword = !HidePassword;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
