/*
 * Wraps a value with a list of validation rules and exposes the messages of the failing rules plus
 * a validity flag; setting Value re-runs the rules when AutoValidation is on.
 */
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stocksrf.viewmodels.inpc;

namespace com.jallarel.dotnet.stocksrf.viewmodels.validation {
    public class ValidatableObject<T> : SimpleObservableObject, IValidity {
        private List<string> errors = new List<string>();
        private bool isValid = true;

        public ValidatableObject(bool autoValidation) {
            AutoValidation = autoValidation;
        }

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public List<string> Errors
        {
            get { return errors; }

            set
            {
                // Replacing the list also announces FirstError, which is computed from it.
                if (Set(ref errors, value, "Errors"))
                    RaisePropertyChanged("FirstError");
            }
        }

        public string FirstError => Errors.FirstOrDefault();

        public bool AutoValidation { get; set; }

        private T innerValue;

        public T Value
        {
            get { return innerValue; }
            set
            {
                // Rules run only when Set returns true and AutoValidation is on.
                if (Set(ref innerValue, value) && AutoValidation)
                    Validate();
            }
        }

        public bool IsValid { get { return isValid; } set { Set(ref isValid, value); } }

        public bool Validate()
        {
            Errors.Clear();
            // A new list is assigned so the setter raises notifications; with two rules of which
            // one fails, Errors holds that one message and IsValid becomes false.
            Errors = Validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
