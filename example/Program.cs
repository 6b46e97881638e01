// Example: points an ENET at the device given on the command line, identifies it, prints its
// sensor block, writes the default parameters for its type and bearing and reads some back.
// dotnet run --project example -- <host> <port>
using System;
using LibENET;
using Lib_IQ_EoL;

var eNET = new ENET(args[0], int.Parse(args[1]));
if (eNET.Connect(false) != 0)
{
    Console.WriteLine("Can not connect to the device at " + args[0] + ":" + args[1]);
    return 1;
}

bool isAirDevice = false;
eDevType devType = eNET.AssignDevType(ref isAirDevice);
Console.WriteLine("Device type: " + devType + (isAirDevice ? ", air bearing" : ", ball bearing"));

SensData sens = eNET.GetSensData(devType);
Console.WriteLine("Sensor: name '" + sens.szName + "', serial no '" + sens.szSerNum + "', type " + sens.nTyp + ", gap " + sens.fGap + ", inertia " + sens.fI);

DefaultDeviceParams.UpdateDefaultParameters(eNET, isAirDevice, devType).Wait();
Console.WriteLine("Default parameters written.");
foreach (int parNo in new[] { 1, 2, 5, 6, 7, 11, 48 })
{
    Console.WriteLine("TIVA GK " + parNo.ToString().PadLeft(2) + " : " + eNET.ReadDeviceParameter(parNo));
}
Console.WriteLine("Next service date: " + eNET.GetNextWartungDate());
return 0;
