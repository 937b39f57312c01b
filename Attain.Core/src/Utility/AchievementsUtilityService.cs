using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Logging;
using Attain.Storage.RaptorDb;
using Microsoft.Extensions.DependencyInjection;
using MsgReader.Exceptions;
using MsgReader.Mime.Header;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Xml.XPath;

namespace Attain.Core.Utility {
    /// <summary>
    /// Encapsulates a <see cref="UtilityService"/> object related to manipulation codes involving badges, certificates, degrees, licenses, seals and other items of these nature, that may be be associated with multiple learning activities/courses.
    /// </summary>
    [ServiceFilter]
    [ServiceExport(typeof(IAchievementsUtilityService), typeof(IUtilityService))]
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService {

        #region Fields
        private const int GreaterOrEqualConditionRef = 2;
        #endregion

        #region Methods

        /// <inheritdoc/>
        [LogBefore("get activity for achievement #{achId}")]
        public async Task<List<CoreItemActivityModel>> GetActivityAsync(int achId) => await Task.FromResult(GetActivity(achId));

        #endregion
    }
}
