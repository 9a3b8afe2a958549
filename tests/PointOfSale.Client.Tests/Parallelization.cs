// The pages keep the POS profile and company in static properties (Home.posProfile,
// CommonPOSFunctions.posProfile/CompanyInfo), shared by every page rendered in the process, so a
// test that changes the profile must not run beside one that reads it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
