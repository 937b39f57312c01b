using Attain.Module.Messaging.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Messaging.Storage.Migrations
{
    [DbContext(typeof(MessagingDbContext))]
    [Migration("20261218141935_InitializeMessagingStorage")]
    public partial class InitializeMessagingStorage : Migration
    {
    }
}
