/*
 * Registers numbered message templates with LogManager, each with its severity and
 * composite-format placeholders. The registered flag makes later calls return at once, but it is
 * set only after every template is added, and nothing locks it.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network
{
	public static class NetworkLogSource
	{
		private static bool registered = false;

		public static void RegisterLogCodes()
		{
			if (registered)
				return;

			// Codes in the 10100 range cover factory creation, listening, transport creation and
			// receive failures.
			LogManager.RegisterLogMessage(LogLevel.Debug, 10100, "Transport factory created. LocalAddress:{0}");

			LogManager.RegisterLogMessage(LogLevel.Debug, 10101, "Started listening on port {0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10102, "Cannot listen on port {0}. Message:{1}");

			LogManager.RegisterLogMessage(LogLevel.Debug, 10103, "Stopped listening on port {0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10104, "Cannot stop listening, port is not listened. Port:{0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10105, "Cannot stop listening. Ex:{0}");

			// These codes are registered out of numeric order; each number stays bound to its own
			// text.
			LogManager.RegisterLogMessage(LogLevel.Error, 10107, "Cannot create transport. Could not resolve IP endpoint. Address:{0}, Port:{1}");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10106, "Cannot create transport. Port is already in use. Port:{0}, Ex:{1}");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10109, "Cannot create transport. All ports are in use. PortRange:{0}-{1}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10108, "Cannot create transport. Port is already in use. Port:{0}");

			// Receive and connection messages; 10110 takes the local endpoint, the remote address
			// and the port as three placeholders.
			LogManager.RegisterLogMessage(LogLevel.Error, 10111, "ReceiveOperation exception. Ex:{0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 10110, "New client connected. Local:{0}, Address:{1}, Port:{2}");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10112, "Unexpected error has occurred. Ex:{0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10113, "Cannot resolve IP endpoint host:{0} port:{1}");

			// Codes in the 10000 range cover a single transport's connect, close, send and
			// receive.
			LogManager.RegisterLogMessage(LogLevel.Debug, 10000, "Transport created. Protocol:{0}");

			LogManager.RegisterLogMessage(LogLevel.Error, 10003, "Cannot connect to remote host. Cannot resolve IP endpoint. Address:{0}, Port:{1}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 10001, "Connected to remote host. Address:{0}, Port:{1}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10002, "Cannot connect to remote host. Address:{0}, Port:{1}, Ex:{2}");

			LogManager.RegisterLogMessage(LogLevel.Debug, 10006, "Transport closed");
			LogManager.RegisterLogMessage(LogLevel.Error, 10007, "Cannot close transport. Ex:{0}");

			// Data-level entries cover payload traffic, while send failures and closed or
			// disconnected states are logged as warnings.
			LogManager.RegisterLogMessage(LogLevel.Data, 10008, "Data sent: {0}");
			LogManager.RegisterLogMessage(LogLevel.Data, 10010, "Transferred bytes:{0}, Result: {1}");
			LogManager.RegisterLogMessage(LogLevel.Data, 10011, "Data received: {0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10012, "Exception occured during receive: {0}");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10005, "Cannot send data, transport is already closed");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10004, "Cannot send data, transport is not connected");
			LogManager.RegisterLogMessage(LogLevel.Warning, 10009, "Send operation failed. Transferred:{0}, Result:{1}");

			// Codes in the 10300 range report server certificate validation outcomes; only 10304,
			// the success case, is at Debug level.
			LogManager.RegisterLogMessage(LogLevel.Error, 10300, "Connection failed. The remote certificate is invalid according to the validation procedure. Address:{0}, Port:{1}");
			LogManager.RegisterLogMessage(LogLevel.Error, 10301, "ServerCertificateValidation result: Server name mismatch. End communication");
			LogManager.RegisterLogMessage(LogLevel.Error, 10302, "ServerCertificateValidation result: Server certificate not available. End communication");
			LogManager.RegisterLogMessage(LogLevel.Error, 10303, "ServerCertificateValidation result: Server certificate validation failed. End communication");
			LogManager.RegisterLogMessage(LogLevel.Debug, 10304, "ServerCertificateValidation result: Server authentication succeeded");

			// Set last, so a call that throws partway leaves the flag false and a later call
			// registers again from the start.
			registered = true;
		}
	}
}
