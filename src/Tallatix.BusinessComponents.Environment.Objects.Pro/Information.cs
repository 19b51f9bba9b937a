/*
 * Professional edition of InformationBase that sets the application name and acts as a factory,
 * with each Create call returning a new Pro implementation of database, option or path
 * information.
 */
using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.BusinessComponents.Environment.Objects.Pro {
   public class Information : InformationBase
   {
        public Information()
        {
            ApplicationName = "Tallatix professional";
        }

        public override IDatabaseInformation CreateDatabaseInformation() {
            return new DatabaseInformationPro();
        }

        public override IOptions CreateOptions()
        {
            return new OptionsPro();
        }

        public override IPathInformation CreatePathInformation()
        {
            return new PathsPro();
        }
    }
}
