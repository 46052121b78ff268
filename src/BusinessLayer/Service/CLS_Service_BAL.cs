using LORVAVEX.PROCNASA.BusinessLayer;
using System;
using System.Threading;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
	/// <summary>
	/// Holds the connection to the monitoring server and the token and monitor for download
	/// requests. The static settings are shared by every instance and must be set before Start.
	/// </summary>
	public class CLS_Service_BAL
	{
		public static string UserLogin { get; set; }
		public static string UserPassword { get; set; }
		public static string ServiceAlias { get; set; }
		public static string ServerZeroHostName { get; set; }
		public static int ServerZeroPort { get; set; }
		private CancellationTokenSource MonitoringTokenSource = null;
		private CLS_MonitorSolicitudesSat_BAL MonitorSolicitudesBal = new CLS_MonitorSolicitudesSat_BAL();
		private CLS_ServerZeroClient SZClient = null;

		/// <summary>
		/// Builds a response carrying the request's Id. Only a ping is marked OK with a description;
		/// any other type is sent back with the response's defaults.
		/// </summary>
		private void SZClient_OnResquest(CLS_ServerZeroClient sender, CLS_ServerZeroClient.Request e)
		{
			try {
				var response = new CLS_ServerZeroClient.Response(e.Id);
				if (e.ResquestType == CLS_ServerZeroClient.eRequestType.Ping) {
					response.OK = true;
					response.Description = "Servicio en ejecución";
				}
				// An exception from building or sending the response is caught and written to the
				// console, so the server gets no answer in that case.
				sender.SendResponse(response);
			}
			catch (Exception ex) {
				Console.WriteLine($"SZClient_OnResquest: {ex.Message}");
			}
		}

		/// <summary>
		/// The server connection is tried first, and a failed connection does not stop monitoring
		/// from starting. A token source left from an earlier Start is disposed before being
		/// replaced.
		/// </summary>
		public void Start()
		{
			//-------------------------------- SERVER ZERO ---------------------------------------
			ServerZeroConnect();
			//-------------------------------- SERVER ZERO ---------------------------------------
			if (MonitoringTokenSource != null) MonitoringTokenSource.Dispose();
			MonitoringTokenSource = new CancellationTokenSource();
			MonitorSolicitudesBal.Start();
		}

		public void Stop()
		{
			//-------------------------------- SERVER ZERO ---------------------------------------
			ServerZeroDisconnect();
			//-------------------------------- SERVER ZERO ---------------------------------------
			if (MonitoringTokenSource != null) {
				MonitoringTokenSource.Cancel();
				MonitoringTokenSource.Dispose();
				MonitoringTokenSource = null;
			}
			// The token is cancelled and cleared before the monitor is stopped, so a later Start creates
			// a fresh one.
			MonitorSolicitudesBal.Stop();
		}

		private void ServerZeroConnect()
		{
			try {
				// Registration happens only when both a positive port and a non-blank host name
				// are set; otherwise SZClient keeps its previous value.
				if (ServerZeroPort > 0 && !string.IsNullOrWhiteSpace(ServerZeroHostName)) {
					var clientInfo = new CLS_ServerZeroClient.Client_Info {
						Id = "7797260f-a237-42dd-af45-9715005f1a11",
						Module = "AuditaNet",
						Name = "AuditaNetService",
						Alias = ServiceAlias,
						Description = "Servicio de AuditaNet para el monitoreo de solicitudes.",
						Monitorable = true
					};
					// Every Connect creates a new client and subscribes the handler to it; a client
					// left from an earlier Start is disconnected first.
					if (SZClient != null) ServerZeroDisconnect();
					SZClient = new CLS_ServerZeroClient(clientInfo);
					SZClient.OnResquest += SZClient_OnResquest;
					SZClient.Connect(ServerZeroHostName, ServerZeroPort, 1000);
				}
			}
			catch (Exception ex) {
				Console.WriteLine($"ServerZeroConnect: {ex.Message}");
			}
		}

		private void ServerZeroDisconnect()
		{
			try {
				// When no connection was ever made, SZClient is null and the exception it causes
				// is caught and logged here.
				SZClient.Disconnect();
			}
			catch (Exception ex) {
				Console.WriteLine($"ServerZeroDisconnect: {ex.Message}");
			}
		}
	}
}
