#!/bin/sh
# Demo game 1.1: leaves a mark in its folder.
echo "game 1.1 started" > started.txt
