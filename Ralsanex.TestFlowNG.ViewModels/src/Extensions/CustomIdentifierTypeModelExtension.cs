/*
 * Copies name, From and To bounds, separator and unique id from an IdentifierTypeModel onto a
 * CustomIdentifierTypeModel, and leaves the target unchanged when the source's UniqueObjectId is
 * Guid.Empty.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    public static class CustomIdentifierTypeModelExtension
    {
        public static void FillIdentifierDetails(
            this CustomIdentifierTypeModel customIdentifierObj, IdentifierTypeModel identifierTypeModel)
        {
            if (identifierTypeModel.UniqueObjectId == Guid.Empty)
            {
                return;
            }

            customIdentifierObj.Name = identifierTypeModel.Name;
            customIdentifierObj.From = identifierTypeModel.From;
            customIdentifierObj.To = identifierTypeModel.To;
            customIdentifierObj.Separator = identifierTypeModel.Separator;
            customIdentifierObj.UniqueObjectId = identifierTypeModel.UniqueObjectId;
        }
    }
}
