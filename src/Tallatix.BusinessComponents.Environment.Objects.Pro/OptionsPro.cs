/*
 * Options source that only recognises OpenServices, for which it returns zero; any other parameter
 * throws ArgumentOutOfRangeException, and every assignment throws it too, whatever the parameter.
 */
using System;
using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.BusinessComponents.Environment.Objects.Pro {
    public class OptionsPro : IOptions {

        public OptionsPro() {
        }

        public int this[OptionParameter parameter] {
            get {
                int val = 0;
                if(parameter != OptionParameter.OpenServices) {
                    throw new ArgumentOutOfRangeException();
                }
                return val;
            }
            set {
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
