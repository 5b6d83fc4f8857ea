/*
 * Hosts a worker and connects it to RabbitMQ. Start builds the subclass, runs Initialize, sleeps
 * for LifeSpan, then calls Stop. App reads appsettings.json once per settings type. MqSettings
 * turns configured names into a reader, which passes each message body to a handler, and a writer,
 * which publishes bytes to an exchange.
 */
using System.Text.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Foundry.IntegrationGateway.Common
{
	public abstract class Starter
	{
		protected TimeSpan LifeSpan;

		public static void Start<T>(string[] args) where T : Starter, new()
		{
			var starter = new T();
			starter.Initialize(args);
			// Initialize must set LifeSpan, because a zero default makes Stop run immediately.
			Thread.Sleep(starter.LifeSpan);
			starter.Stop();
		}

		protected abstract void Initialize(string[] args = null);

		protected abstract void Stop();

		protected void ReportConsole(string line)
			=> Console.WriteLine(line);
	}

	public class AppSettings
	{
	}

	public static class App<T>
	{
		/// <summary>
		/// The whole file is deserialized into T when the type initializes.
		/// </summary>
		public static readonly T Instance = JsonSerializer.Deserialize<T>(File.ReadAllText("appsettings.json"));
	}
}

namespace Foundry.IntegrationGateway.Common.ClientApi
{
	public class MqSettings : AppSettings
	{
		public string ReadFromQueueName { get; set; }
		public string WriteToExchangeName { get; set; }

		public MqReader CreateFromEndPoint()
			=> new MqReader { ReadFromQueueName = ReadFromQueueName };

		public MqWriter CreateToEndPoint()
			=> new MqWriter { WriteToExchangeName = WriteToExchangeName };
	}

	public class MqEndPoint : IDisposable
	{
		/// <summary>
		/// Each endpoint opens its own connection on construction, using default ConnectionFactory
		/// settings.
		/// </summary>
		protected IModel Channel = new ConnectionFactory().CreateConnection().CreateModel();

		public void Dispose()
			=> Channel.Close();
	}

	public class MqReader : MqEndPoint
	{
		public string ReadFromQueueName;

		public void ReadFrom(Action<byte[]> handler)
		{
			var consumer = new EventingBasicConsumer(Channel);
			consumer.Received += (sender, message) => handler(message.Body.ToArray());
			// With autoAck true, the broker acknowledges each message on delivery, before the
			// handler runs.
			Channel.BasicConsume(ReadFromQueueName, true, consumer);
		}
	}

	public class MqWriter : MqEndPoint
	{
		public string WriteToExchangeName;

		public void WriteTo(byte[] payload)
			=> Channel.BasicPublish(WriteToExchangeName, "", null, payload);
	}
}
