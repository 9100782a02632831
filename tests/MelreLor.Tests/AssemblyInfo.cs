using Xunit;

// The program's classes share process-wide state (the settings file in the working directory,
// Properties.Settings.Default), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
