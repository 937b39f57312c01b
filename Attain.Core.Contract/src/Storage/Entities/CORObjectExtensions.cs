/*
 * Builds an object item model by deserializing the entity's JSON Data with Newtonsoft. It then
 * overwrites CreatedAt with the modification time and CreatedBy with the name that getName returns
 * for the modifier.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Dynamic;

namespace Attain.Storage.Entities
{
  public static class CORObjectExtensions
  {
    public static ObjectItemModel ToItemModel(this CORObject obj, Func<int,string> getName)
    { 
      var itemModel = JsonConvert.DeserializeObject<ObjectItemModel>(obj.Data);
      itemModel.CreatedAt = obj.ModifiedAt;
      itemModel.CreatedBy = getName(obj.ModifiedBy);
      return itemModel;
    }
  }
}
