/*
 * Maps an ETL log row to its model by copying fields and turning the text error code into
 * EtlErrorType.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using System;

namespace Attain.Storage.Entities
{
    public static class EXTLogExtensions
    {
        public static EtlLogModel ToModel(this EXTLog log)
        {
            var model = new EtlLogModel
            {
                Id = log.Id,
                RowNumber = log.RowNumber,
                ExtractId = log.ExtractId,
                Kind = log.Kind,
                Message = log.Message,
                Time = log.Time
            };

            // A null or empty code leaves ErrorType at its default. A code that Convert.ToInt32
            // cannot parse, such as "abc", becomes Unknown. A numeric code is cast directly,
            // whether or not the enum names that value.
            if (!string.IsNullOrEmpty(log.ErrorCode))
            {
                try
                {
                    model.ErrorType = (EtlErrorType)Convert.ToInt32(log.ErrorCode);
                }
                catch
                {
                    model.ErrorType = EtlErrorType.Unknown;
                }
            }

            return model;
        }
    }
}
