set -e
apt-get update
apt-get install -y rabbitmq-server amqp-tools
service rabbitmq-server start
amqp-declare-queue -q in
amqp-publish -r in -b one
amqp-consume -e amq.fanout -r x -c 1 cat >out &
cd src
dotnet run | grep '3 bytes read'
grep -x one ../out
