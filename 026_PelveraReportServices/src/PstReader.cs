// 024's AuditViewer imports this namespace and uses nothing from it; it holds no type.
namespace Pelvera.ReportServices.PstReader
{
}
