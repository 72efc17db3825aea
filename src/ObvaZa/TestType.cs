// RabbitUtility.mode is compared with TestType.Phone: TestType is the project mode.
global using TestType = BralaDor.ProjectMode;
