// The device tests share static settings (CommonClass.PrintTimeOut, the radio's BT_DEVICES).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
