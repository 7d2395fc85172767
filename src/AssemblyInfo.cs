using System;
using System.Reflection;
using System.Runtime.InteropServices;

// As informações gerais relativas a um assembly são controladas através do seguinte 
// conjunto de atributos. Altere estes valores de atributo para modificar as informações
// associadas a um assembly.
[assembly: AssemblyTitle("PelvoTor ETL Plus")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("PelvoTor Consulting")]
[assembly: AssemblyProduct("PelvoTor ETL Plus")]
[assembly: AssemblyCopyright("Copyright © PelvoTor Consulting 2021")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
// A definição de GuidAttribute a seguir só será necessária se o projeto for exposto ao COM.
[assembly: Guid("f32aba7a-ae0d-4b45-8e43-c7aa8135a341")]

// As informações de versão de um assembly consistem nos quatro valores a seguir:
//
//      Versão Principal
//      Versão Secundária 
//      Número da Versão
//      Revisão
//
// Year.Month.Day.Revision - where Day = month day + 30
[assembly: AssemblyVersion("2026.08.046.0000")]
[assembly: AssemblyFileVersion("2026.08.046.0000")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EvveRo.Tests")]
