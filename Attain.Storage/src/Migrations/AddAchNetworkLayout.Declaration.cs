using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations;

public partial class AddAchNetworkLayout : Migration
{
}
