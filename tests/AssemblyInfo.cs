// The plug-ins and the app share static state and fixed ports: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
