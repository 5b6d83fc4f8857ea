/*
 * Subscribes to one message queue and forwards each received payload to an outgoing exchange,
 * logging byte counts to the console. Initialize opens both endpoints and registers the read
 * callback; Stop disposes them.
 */
using System;

using Foundry.IntegrationGateway.Common;
using Foundry.IntegrationGateway.Common.ClientApi;

namespace Foundry.IntegrationGateway.Components.XQueryTransform
{
	public class Program : Starter
	{
		MqReader _fromMq;
		MqWriter _toMq;

		public static void Main(string[] args)
			=> Start<Program>(args);

		public Program()
		{
			// LifeSpan is read from Settings at construction, before Initialize runs.
			LifeSpan = App<Settings>.Instance.LifeSpan;
		}

		protected override void Initialize(string[] args = null)
		{
			_fromMq = App<MqSettings>.Instance.CreateFromEndPoint();
			_toMq = App<MqSettings>.Instance.CreateToEndPoint();

			// _toMq is created first so the callback can write as soon as reads begin.
			_fromMq.ReadFrom(
				(payload) =>
				{
					ReportConsole($"{payload.Length} bytes read from [{_fromMq.ReadFromQueueName}] - Transformed - {payload.Length} bytes written to [{_toMq.WriteToExchangeName}]");

					_toMq.WriteTo(payload);

				});

		}

		protected override void Stop()
		{
			_fromMq.Dispose();
			_toMq.Dispose();
		}

	}

	/// <summary>
	/// Only LifeSpan is read in this code.
	/// </summary>
	public class Settings : AppSettings
	{
		public string XQueryFile { get; set; }
		public TimeSpan LifeSpan { get; set; }
	}
}
