using Xunit;

// The program's tests start phone stand-ins on fixed local ports (usbmuxd, adb) that every device scan
// sees, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
