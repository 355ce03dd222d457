// The namespace EZBrain.Reports: CReports imports it (using EZBrain.Reports;) but uses no type of it.
namespace EZBrain.Reports
{
}
